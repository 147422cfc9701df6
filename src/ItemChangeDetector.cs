/// <summary>
/// Reports whether the observed item changed since the last call. It returns true when the value
/// becomes null, becomes non-null, or has a different summary, and it compares against a private
/// summary copy. A repeated equal call returns false.
/// </summary>
public class ItemChangeDetector
{
    private Item currentItemData = null;
    bool isNull = false;

    public bool Update(Item item)
    {
        if (item == null)
        {
            if (isNull)
            {
                return false;
            }
            isNull = true;
        }
        else
        {
            if (!isNull && currentItemData != null && item.IsSummaryEqual(currentItemData))
            {
                return false;
            }

            if (currentItemData == null)
            {
                currentItemData = new Item();
            }
            item.CopySummary(currentItemData);
            isNull = false;
        }
        return true;
    }
}
