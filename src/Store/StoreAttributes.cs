/*
 * Marker attributes with no members, used to tag behaviour methods as commit, get or delete steps.
 */
using System;

namespace quaritor.Neptune.Store
{
    public class BehaviourCommitAttribute : Attribute { }
    public class BehaviourGetAttribute : Attribute { }
    public class BehaviourDeleteAttribute : Attribute { }
}
