using System.Linq;
using System.Threading.Tasks;
using EvdaTo;
using Newtonsoft.Json.Linq;
using NorteNor.Interop.PasswordManager;
using NorteNor.OBVIZA.PasswordManager;
using Xunit;
using static Security.Tests.PasswordManager.PasswordManagerEngine;

namespace Security.Tests.PasswordManager
{
	[Collection("PasswordManager")]
	public class ProfileFieldsTests
	{
		private const string DesktopId = "{11111111-0000-0000-0000-000000000003}";

		public ProfileFieldsTests()
		{
			Reset();
			lock (DSStore.Sync)
			{
				DSStore.Profiles[DesktopId] = JObject.Parse(@"{""profilename"":""Desktop"",""auxurl"":""C:\\Apps\\app.exe"",""groupname"":"""",""canbelaunched"":false,""fields"":[
					{""index"":""1"",""type"":""t"",""disp"":""User"",""value"":"""",""accid"":1},
					{""index"":""2"",""type"":""t"",""disp"":""Domain"",""value"":""corp"",""accid"":2},
					{""index"":""3"",""type"":""p"",""disp"":"""",""value"":""pw"",""accid"":3,""hist"":[""a"",""b""]},
					{""index"":""4"",""type"":""c"",""disp"":""Remember"",""value"":""No"",""accid"":4},
					{""index"":""5"",""type"":""d"",""disp"":""Role"",""value"":""admin"",""accid"":5,""ignore"":true},
					{""index"":""6"",""type"":""d"",""disp"":""Role"",""value"":""user"",""accid"":6},
					{""index"":""7"",""type"":""b"",""disp"":""Sign in"",""value"":"""",""accid"":7},
					{""index"":""8"",""type"":""t"",""disp"":""Secret"",""value"":""x"",""accid"":8,""hide"":true}]}");
			}
		}

		[Fact]
		public void LoadedProfile_FollowsTheFieldRules() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var desktop = provider.Profiles.Single(p => p.Name == "Desktop");

			Assert.False(desktop.IsWeb || desktop.CanLaunch);
			Assert.Equal("corp", desktop.UserName);
			Assert.Equal(new[] { "User", "Domain", "", "Remember", "Role" }, desktop.Fields.Select(f => f.Name));
			Assert.Equal("Password", desktop.Fields[2].GetDisplayName());
			Assert.False(((CheckBoxField)desktop.Fields[3]).IsChecked);
			Assert.Equal(new[] { "admin", "user" }, ((ComboBoxField)desktop.Fields[4]).Values);
			var submit = (ComboBoxField)desktop.AutoSubmit;
			Assert.Equal(new[] { "Sign in", "Do not submit" }, submit.Values);
			Assert.Equal("Sign in", submit.SelectedValue);
		});

		[Fact]
		public void EditedFields_AreWrittenBackByTheirRules() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var desktop = provider.Profiles.Single(p => p.Name == "Desktop");
			using (var operation = await provider.GetEditOperation(desktop))
			{
				((ComboBoxField)desktop.AutoSubmit).SelectedValue = "Do not submit";
				((CheckBoxField)desktop.Fields[3]).IsChecked = true;
				((PasswordField)desktop.Fields[2]).ClearHistory();
				((ComboBoxField)desktop.Fields[4]).SelectedValue = "guest";
				await operation.Commit();
			}

			var fields = (JArray)DSStore.Profiles[DesktopId]["fields"];
			Assert.False((bool)DSStore.Profiles[DesktopId]["submit"]);
			Assert.True((bool)fields[6]["ignore"]);
			Assert.Equal("True", (string)fields[3]["value"]);
			Assert.Null(fields[2]["hist"]);
			Assert.Equal(new[] { "guest", "user" }, fields.Skip(4).Take(2).Select(f => (string)f["value"]));
			Assert.Equal(new[] { false, true }, fields.Skip(4).Take(2).Select(f => (bool)f["ignore"]));
		});

		[Fact]
		public void UnchangedChoice_IsWrittenBackAsLoaded() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var desktop = provider.Profiles.Single(p => p.Name == "Desktop");
			using (var operation = await provider.GetEditOperation(desktop))
			{
				((CheckBoxField)desktop.Fields[3]).IsChecked = true;
				await operation.Commit();
			}

			var fields = (JArray)DSStore.Profiles[DesktopId]["fields"];
			Assert.Equal(new[] { "admin", "user" }, fields.Skip(4).Take(2).Select(f => (string)f["value"]));
			Assert.Equal(new[] { true, false }, fields.Skip(4).Take(2).Select(f => (bool)f["ignore"]));
		});

		[Fact]
		public void EditorRows_EditTheProfile() => UiThread.Run(async () =>
		{
			var provider = await LoadedProvider();
			var mail = provider.Profiles.Single(p => p.Name == "Mail");
			using (var operation = await provider.GetEditOperation(mail))
			{
				var rows = FieldViewModelBase.CreateFieldViewModels(mail, provider.Groups, new HistoryPicker()).ToList();
				Assert.Equal(new[] { typeof(NameFieldViewModel), typeof(GroupFieldViewModel), typeof(TextFieldViewModel), typeof(PasswordFieldViewModel), typeof(CompromisedFieldViewModel) },
					rows.Select(r => r.GetType()));
				((NameFieldViewModel)rows[0]).Value = "Mail 2";
				((GroupFieldViewModel)rows[1]).SelectedCategory = "Home";
				var user = (TextFieldViewModel)rows[2];
				user.Value = "somebody";
				user.Value = user.Items.Single().ToString();
				((CheckboxFieldViewModel)rows[4]).IsChecked = true;
				((PasswordFieldViewModel)rows[3]).ShowPasswordHistory();
				await operation.Commit();
			}

			var stored = Stored("Mail 2");
			Assert.Equal("Home", (string)stored["groupname"]);
			Assert.Equal("alice", (string)stored["fields"][0]["value"]);
			Assert.True((bool)stored["iscompromised"]);
			Assert.Equal("old1", (string)stored["fields"][1]["value"]);
			Assert.Contains("Home", DSStore.Groups);
		});

		/// <summary>
		/// The user picking the first value of the password history dialog.
		/// </summary>
		private class HistoryPicker : Caliburn.Micro.IWindowManager
		{
			public bool? ShowDialog(object rootModel, object context = null, System.Collections.Generic.IDictionary<string, object> settings = null)
			{
				var history = (PasswordHistoryViewModel)rootModel;
				history.SelectedValue = history.Values[0];
				return true;
			}

			public void ShowWindow(object rootModel, object context = null, System.Collections.Generic.IDictionary<string, object> settings = null)
			{
			}

			public void ShowPopup(object rootModel, object context = null, System.Collections.Generic.IDictionary<string, object> settings = null)
			{
			}
		}
	}
}
