namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Member order sets the stored numbers, so new challenges go at the end.
    /// </summary>
    public enum ChallengeType
    {
        ENEMIESMOVEFAST,
        PLAYERSDONOTMOVE,
        FIRSTABILITYONLY,
        TOGETHERASONE,
        THOUSANDENEMIES,
        NOSANITYTIME,
        NOREWARDS,
        JUSTGOLDNOEXP,
        WAVECOUNTDOUBLES,
        RANDOMABILITIES,
        ABSOLUTEUNIT,
        CONTINEOUSSPAWN,
    }
}
