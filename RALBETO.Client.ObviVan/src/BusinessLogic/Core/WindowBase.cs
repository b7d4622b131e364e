using MahApps.Metro.Controls;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.BusinessLogic.VTool;

namespace RALBETO.Client.ObviVan.BusinessLogic.Core
{
	/// <summary>
	/// Base window holding the session state (command line, signed user, access code, the test
	/// chosen and the user's test run). Windows hand it on to the next window by setting these
	/// properties; pages read it through PageBase.RootWnd.
	/// </summary>
	public class WindowBase : MetroWindow
	{
		#region Properties

		public CommandObject CommObject { get; set; }

		public UserSigned UserSigned { get; set; }

		public AccessCode AccessCode { get; set; }

		public Test Test { get; set; }

		public UserTest UserTest { get; set; }

		public bool IsNewTest { get; set; }

		public bool IsTrialTest { get; set; }

		public bool IsReviewTest { get; set; }

		/// <summary>
		/// The validation tool's selection (category, product, test, language, questions).
		/// </summary>
		public WrapData SelectedData { get; set; }

		#endregion
	}
}
