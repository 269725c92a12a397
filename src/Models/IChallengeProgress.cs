namespace WeekendDropsUI.Models
{
    /// <summary>
    /// The progress fields weekly and daily challenges share, so live tracking treats both alike.
    /// </summary>
    public interface IChallengeProgress
    {
        string Id { get; }
        string Type { get; }
        int Current { get; }
        int Target { get; }
        bool Completed { get; }
        int MinDistanceMeters { get; }
        string TargetWeaponClass { get; }
        string TargetBoss { get; }
    }
}
