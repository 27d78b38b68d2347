// ActivityItem.State under the name the gift files use: 1 free, 2 grabbed.
public static class TouchableState
{
    public const int Free = 1;
    public const int Grabbed = 2;
}
