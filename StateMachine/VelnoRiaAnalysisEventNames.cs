/*
 * Names the events of the analysis state machine as public static strings in three groups: outcome
 * (success, error, abort), setup and cleanup, and per-shot processing with a more-shots or
 * no-more-shots branch.
 */
namespace StateMachine
{
	/// <summary>
	/// Summary description for VelnoRiaAnalysisEventNames.
	/// </summary>
	public class VelnoRiaAnalysisEventNames
	{
		/// <summary>
		/// The constructor does nothing, because every member is static and is read through the
		/// class name.
		/// </summary>
		public VelnoRiaAnalysisEventNames()
		{
		}

		public static string Success = "ANALYSIS_SUCCESS";
		public static string Error = "ANALYSIS_ERROR";
		public static string Abort = "ABORT_ANALYSIS";

		public static string Start = "CREATE_ANALYSIS";
		public static string Stopped = "ANALYSIS_CLEANED";
		public static string Ready = "ANALYSIS_CREATED";

		public static string NewShot = "ANALYSIS_NEW_SHOT";
		public static string Processed = "ANALYSIS_PROCESSED";
		public static string Finish = "ANALYSIS_FINISH";
		public static string Saved = "ANALYSIS_SAVED";
		public static string SaveError = "ANALYSIS_SAVE_ERROR";
		public static string NoMoreShots = "ANALYSIS_NO_MORE_SHOTS";
		public static string MoreShots = "ANALYSIS_MORE_SHOTS";
	}
}
