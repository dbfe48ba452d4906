/// <summary>
/// Edge of a jigsaw piece. The two tab shapes are 1 and 2, since Jigsaw draws Range(1, 3) and gives
/// the neighbour the opposite shape as 3 minus the value.
/// </summary>
public enum SideType
{
    FLAT = 0,
    CONVEX = 1,
    CONCAVE = 2
}
