// ActivityItem.State under the name the train files use: 0 idle (stashed), 1 free, 2 grabbed.
public static class ActivityItemState
{
    public const int Idle = 0;
    public const int Free = 1;
    public const int Grabbed = 2;
}
