namespace quaritor.Neptune.Store;

public class WhereClauses
{
    public WhereClauses(params string[] clauses)
    {
        Clauses.AddRange(clauses);
    }

    public List<string> Clauses { get; set; } = new List<string>();

    public string GetWhere() => GetWhereClauses(Clauses);
    
    public static string GetWhereClauses(List<string> clauses)
    {
        string sql = "";
        // Null or empty input gives an empty string. Callers must leave out the WHERE keyword when
        // that happens.
        if (clauses != null && clauses.Count > 0)
        {
            // Each clause is kept in parentheses, so "a OR b" and "c" give "(a OR b) AND (c)".
            sql = string.Join(" AND ", clauses.Select(clause => $"({clause})"));
        }
        return sql;
    }
}
