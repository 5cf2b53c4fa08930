using UnityEngine;

/// <summary>
/// Only players on their first run are rolled into this test.
/// </summary>
public class NewPlayerCaseStudy : CaseStudy
{
    public override bool are_case_study_conditions_met()
    {
        return PuzzleMain.NumberOfRuns == 0;
    }
}
