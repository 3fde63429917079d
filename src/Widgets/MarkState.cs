namespace MiniMap.Widgets
{
    /// <summary>
    /// Once a mark is Die, MarkDead leaves it unchanged.
    /// </summary>
    public enum MarkState
    {
        Alive, // 存活
        Die, // 死亡
    }
}
