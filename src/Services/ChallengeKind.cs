namespace WeekendDropsUI.Services
{
    /// <summary>The activity a challenge type names; see ChallengeKinds.Of.</summary>
    public enum ChallengeKind
    {
        Other,
        Kill,
        Survive,
        Loot
    }
}
