/*
 * Turns a list of column names into the select part of a SQL statement.
 */
namespace quaritor.Neptune.Store;

public class FieldQuery
{
    public FieldQuery(params string[] fields) { Fields = fields; }

    public string[] Fields { get; set; }

    public string GetSelect()
    {
        return GetSelectFields(Fields);
    }

    public static string GetSelectFields(string[] fields)
    {
        string sql = "";
        // Null or empty gives "*", and ["id","name"] gives "id,name", joined as given with no
        // quoting.
        if(fields != null && fields.Count() > 0)
        {
            sql = string.Join(",", fields);
        }
        else
        {
            sql = "*";
        }
        return sql;
    }
}
