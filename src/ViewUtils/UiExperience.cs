/*
 * Reads the Windows System Assessment Tool graphics score once, in the static constructor, through
 * late-bound COM calls. The score drives two display settings: whether to run with a simpler UI
 * and how opaque the main window should be. Any failure, or an assessment that is not valid,
 * stores -1, which counts as low and selects the reduced settings. The first access to either
 * static property triggers the query.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Reflection;

namespace MediaController.ViewUtils
{
    // Helper calss for querying the computer's UiExperience..   
    public sealed class UiExperience
    {
        // From winsat.h of the Platform SDK.
        private enum WINSAT_ASSESSMENT_STATE
        {
            WINSAT_ASSESSMENT_STATE_UNKNOWN = 0,
            WINSAT_ASSESSMENT_STATE_MIN = 0,
            WINSAT_ASSESSMENT_STATE_VALID,
            WINSAT_ASSESSMENT_STATE_INCOHERENT_WITH_HARDWARE,
            WINSAT_ASSESSMENT_STATE_NOT_AVAILABLE,
            WINSAT_ASSESSMENT_STATE_MAX,
            WINSAT_ASSESSMENT_STATE_INVALID = WINSAT_ASSESSMENT_STATE_MAX
        };

        // From winsat.h of the Platform SDK.
        private enum WINSAT_ASSESSMENT_TYPE
        {
            WINSAT_ASSESSMENT_MEMORY = 0,
            WINSAT_ASSESSMENT_CPU = 1,
            WINSAT_ASSESSMENT_DISK = 2,
            WINSAT_ASSESSMENT_D3D = 3,
            WINSAT_ASSESSMENT_GRAPHICS = 4
        };

        /// <summary>
        /// Graphics score from the assessment, or -1 when it is unavailable. It is set once and
        /// read by RunAtReducedUiComplexity.
        /// </summary>
        private static float score;

        static UiExperience()
        {
            try
            {
                // Create a new instance of the Windows System Assessment Tool object.
                Type t = Type.GetTypeFromProgID("QueryWinSAT", true);
                object o = Activator.CreateInstance(t);

                // WindowsExperienceIndex/WinSAT Tool contains information
                // sometimes not in sync with current hardware information
                // http://msdn.microsoft.com/en-us/library/cc248586.aspx
                // Remarks section
                object objWinSATAssessmentInfo = t.InvokeMember("Info",
                    BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, o, null);

                WINSAT_ASSESSMENT_STATE state = (WINSAT_ASSESSMENT_STATE)objWinSATAssessmentInfo.GetType()
                    .InvokeMember("AssessmentState", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public,
                    null, objWinSATAssessmentInfo, null);

                // Any state other than valid, such as incoherent with hardware or not available,
                // is treated like a failure.
                if (state != WINSAT_ASSESSMENT_STATE.WINSAT_ASSESSMENT_STATE_VALID)
                {
                    UiExperience.score = (float)-1.0;
                }
                // Get the graphics assessment...
                else
                {
                    object objWinSATAssessmentScore = objWinSATAssessmentInfo.GetType().InvokeMember("GetAssessmentInfo",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, objWinSATAssessmentInfo,
                        new object[] { WINSAT_ASSESSMENT_TYPE.WINSAT_ASSESSMENT_GRAPHICS });

                    // The returned Score is unboxed directly as float. Any other boxed type throws
                    // InvalidCastException, which the catch also turns into -1.
                    UiExperience.score = (float)objWinSATAssessmentScore.GetType().InvokeMember("Score",
                        BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, objWinSATAssessmentScore, null);
                }
            }
            catch
            {
                UiExperience.score = (float)-1.0;
            }


        }

        /// <summary>
        /// Scores below 4.0 choose the reduced UI. For example, 3.9 or -1 give true, and 4.0 gives
        /// false.
        /// </summary>
        public static bool RunAtReducedUiComplexity
        {
            get
            {
                return score < 4.0 ;
            }
        }

        /// <summary>
        /// Fully opaque at reduced complexity, otherwise 95 percent opacity; for example, a score
        /// of 5.1 gives 0.95.
        /// </summary>
        public static double AppWindowTransparency
        {
            get
            {
                if ( RunAtReducedUiComplexity )
                    return 1.0;
                return 0.95;
            }
        }
    }
}
