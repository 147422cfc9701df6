/// <summary>
/// Implemented by objects that take an integer character ID through SetCharaID.
/// </summary>
public interface IHaveCharaId
{
    void SetCharaID(int id);
}
