/// <summary>
/// Holds two integers, x and y, set together by the constructor.
/// </summary>
public struct IntVector2
{
    public int x;
    public int y;

    public IntVector2(int p1, int p2)
    {
        x = p1;
        y = p2;
    }
}
