namespace quaritor.Neptune.Store;

public static class StoreUtils
{
    /// <summary>
    /// Updates the ModifiedAt and CreatedAt fields of a list of NeptuneObjects to passed unixTime, if CreatedAt value is -1
    /// </summary>
    public static void UpdateTimeStamps<T>(List<T> items, long unixTime)
    {
        items.Cast<INeptuneObject>().ToList().ForEach(item =>
        {
            item.ModifiedAt = unixTime;
            // -1 marks a record that was never stamped, so existing creation times survive.
            // ModifiedAt is always overwritten.
            if(item.CreatedAt == -1)
            {
                item.CreatedAt = unixTime;
            }

        });

    }



}
