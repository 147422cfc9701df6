/// <summary>
/// Records a float value v for the map cell at row r, column c.
/// </summary>
public interface IKnownMapper
{
    void BakeKnown(int r, int c, float v);
}
