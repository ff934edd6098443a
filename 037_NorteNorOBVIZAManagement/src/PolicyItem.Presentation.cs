/*
 * Pairs a WPF UserControl view with a Caliburn conductor that keeps all of a policy's credential
 * extensions active at once. The constructor sorts the credentials, stores the policy's credential
 * types and builds a display name from the credentials' own names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.OBVIZA.Management.Properties;

namespace NorteNor.OBVIZA.Management {
	#region presentation

	/// <summary>
	/// PolicyItemView.xaml
	/// </summary>
	public partial class PolicyItemView : UserControl
	{
		public PolicyItemView()
		{
			InitializeComponent();
		}
	}
	#endregion

	#region viewmodel

	/// <summary>
	/// A single policy item made up of the credentials (ordered by their metadata) that the policy combines.
	/// </summary>
	public class PolicyItemViewModel : Conductor<object>.Collection.AllActive {
		/// <summary>
		/// Reading Value creates each lazy extension. OrderBy is stable, so equal Order values keep
		/// their input order. Only items that implement IHaveDisplayName contribute to the name;
		/// for example, items named "A" and "B" give the format argument "A B".
		/// </summary>
		internal PolicyItemViewModel(CredentialTypes policy, IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>> policyCredentials) {
			this.Items.AddRange(policyCredentials.OrderBy((Lazy<IExtension, CredentialExtensionMetadata> p) => p.Metadata.Order).Select(p => p.Value));
			this.CredentialTypes = policy;
			this.DisplayName = string.Format(Properties.Resources.PolicyItem_DisplayName, string.Join(" ", this.Items.OfType<IHaveDisplayName>().Select(p => p.DisplayName)));
		}

		public CredentialTypes CredentialTypes { get; }
	}
	#endregion
}
