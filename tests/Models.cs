/*
 * Test models: a note with text, made by id through Of, and a subtype that adds nothing.
 */
using quaritor.Neptune.Model;

namespace quaritor.Neptune.Tests;

public class Note : NeptuneObject
{
    public string Text { get; set; } = string.Empty;

    public static Note Of(string id, string text = "") => new Note { NId = id, Text = text };
}

public class SpecialNote : Note { }
