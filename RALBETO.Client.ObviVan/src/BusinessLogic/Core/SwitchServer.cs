using System;
using System.Collections.Generic;
using System.Linq;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Core
{
	/// <summary>
	/// Builds the start's CommandObject from the command line. Arguments are name=value pairs
	/// (a leading '-' or '/' is allowed, names in any case): server (an EClientServer name),
	/// user and pass (encrypted with Encryption.EncryptLogin; Login decrypts them, the validation
	/// tool takes them as they are), code, test (test id), saved (saved user-test id) and, for the
	/// validation tool's preselection, category, product, mode, lang and questions (comma
	/// separated ids). A start that names no test to go to (test, saved or questions) stops at
	/// every screen.
	/// </summary>
	public static class SwitchServer
	{
		// The arguments that name a test to go to; the screens on the way there do not wait.
		private static readonly string[] JumpArgs = { "test", "saved", "questions" };

		[Obsolete("The command line switches are kept for the launcher and the validation tool only.")]
		public static CommandObject Switch()
		{
			return Switch(Environment.GetCommandLineArgs().Skip(1));
		}

		public static CommandObject Switch(IEnumerable<string> args)
		{
			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var arg in args)
			{
				// Only the first '=' splits, so base64 padding stays in the value.
				var pos = arg.IndexOf('=');
				if (pos <= 0)
					continue;
				values[arg.Substring(0, pos).TrimStart('-', '/').Trim()] = arg.Substring(pos + 1).Trim();
			}

			EClientServer server;
			if (!Enum.TryParse(Get(values, "server"), true, out server))
				server = EClientServer.Live;

			string user = Get(values, "user");
			string pass = Get(values, "pass");
			string code = Get(values, "code");
			int testId = GetInt(values, "test");

			CommandObject commOb;
			if (!string.IsNullOrWhiteSpace(code) && testId > 0)
				commOb = new CommandObject(server, user, pass, code, testId);
			else if (!string.IsNullOrWhiteSpace(code))
				commOb = new CommandObject(server, user, pass, code);
			else if (!string.IsNullOrWhiteSpace(user) && !string.IsNullOrWhiteSpace(pass))
				commOb = new CommandObject(server, user, pass);
			else
				commOb = new CommandObject(server);

			commOb.SavedTestId = GetInt(values, "saved");
			if (testId > 0)
				commOb.TestID = testId;

			// Validation-tool preselection.
			commOb.Category = GetInt(values, "category");
			commOb.Product = GetInt(values, "product");
			commOb.Mode = GetInt(values, "mode");
			// Lower-cased: the selection matches it against lower-cased language prefixes.
			commOb.TestLanguage = Get(values, "lang")?.ToLower();
			var questions = Get(values, "questions");
			if (!string.IsNullOrWhiteSpace(questions))
			{
				int qid;
				commOb.QuestionIds = questions.Split(',')
					.Where(q => int.TryParse(q.Trim(), out qid))
					.Select(q => int.Parse(q.Trim())).ToList();
				// Preselected questions carry the validation tool on to the code editor.
				commOb.AllowGoForward = true;
			}

			// An interactive start waits for the user on every screen.
			if (!JumpArgs.Any(values.ContainsKey))
				commOb.StopSwitches();
			// The validation tool's editor always waits for the tester; Take Test starts a run itself.
			commOb.StopAtCodeEditor = true;

			return commOb;
		}

		private static string Get(Dictionary<string, string> values, string name)
		{
			string value;
			return values.TryGetValue(name, out value) && value.Length > 0 ? value : null;
		}

		private static int GetInt(Dictionary<string, string> values, string name)
		{
			int value;
			return int.TryParse(Get(values, name), out value) ? value : 0;
		}
	}
}
