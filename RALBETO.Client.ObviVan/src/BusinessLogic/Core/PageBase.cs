/*
 * Gives derived WPF pages shortcuts to session state held by the RootWindow hosting them. Every
 * property but UserId in validation-tool mode reads through RootWnd, so they only work once the
 * page sits inside a RootWindow.
 */
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Presentation;
using System.Windows;
using System.Windows.Controls;

namespace RALBETO.Client.ObviVan.BusinessLogic.Core
{
	public class PageBase : Page
	{
		#region Properties

		/// <summary>
		/// Gets a reference to the root window.
		/// </summary>
		public RootWindow RootWnd
		{
			get
			{
				return Window.GetWindow(this) as RootWindow;
			}
		}

		/// <summary>
		/// In validation-tool mode the id is 0 and RootWnd is not read at all.
		/// </summary>
		public long UserId
		{
			get
			{
				if (ClientSettings.Instance.IsValidationTool)
				{
					return 0;
				}

				return RootWnd.UserSigned.Id;
			}
		}

		public bool IsNewTest
		{
			get
			{
				return RootWnd.IsNewTest;
			}
		}

		public bool IsTrialTest
		{
			get
			{
				return RootWnd.IsTrialTest;
			}
		}

		public long CodeId
		{
			get
			{
				return RootWnd.AccessCode.Id;
			}
		}

		public long UserTestId
		{
			get
			{
				return RootWnd.UserTest.UserTestId;
			}
		}

		public long TestId
		{
			get
			{
				return RootWnd.Test.Id;
			}
		}

		public Test Test
		{
			get
			{
				return RootWnd.Test;
			}
		}

		public UserTest UserTest
		{
			get
			{
				return RootWnd.UserTest;
			}
		}
		#endregion
	}
}
