/// <summary>
/// 地面に埋まっていて掘り出せる罠
/// </summary>
public interface IMineTrap
{
}
