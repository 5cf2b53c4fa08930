/*
 * Withholds new cases from devices whose platform and aspect ratio both match an excluded pair;
 * players who already have a stored case keep it, because only the first-time condition is
 * overridden.
 */
using UnityEngine;

public class DeviceExclusionCaseStudy : CaseStudy
{
    [System.Serializable]
    class PlatformAndAspectRatio
    {
        public Platform m_platform = Platform.ANDROID;
        public MPTKAspectRatio m_aspect_ratio;
    }

    [SerializeField]
    PlatformAndAspectRatio[] m_platforms_and_aspect_ratios_to_exclude;

    public override bool are_case_study_conditions_met()
    {
        for (int i = 0; i < m_platforms_and_aspect_ratios_to_exclude.Length; ++i)
        {
            PlatformAndAspectRatio excluded_pair = m_platforms_and_aspect_ratios_to_exclude[i];
            if (excluded_pair.m_platform == Platforms.platform && excluded_pair.m_aspect_ratio == AspectRatios.GetAspectRatio())
            {
                return false;
            }
        }
        return true;
    }
}
