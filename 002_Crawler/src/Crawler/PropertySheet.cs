using System;
using System.ComponentModel;

namespace Crawler
{
	/// <summary>
	/// This class defines a property sheet wrapper.
	/// </summary>
	[Serializable]
	public class PropertySheet
	{

		#region Public Properties
		/// <summary>
		/// Instance name.
		/// </summary>
		string name = null; 
		/// <summary>
		/// ReadOnly only blocks editing in a property editor; code can still assign Name through
		/// the setter.
		/// </summary>
		[ReadOnly(true), Category("General")]
		[Description("The unique name associated with the component, connector or provider.")]
		public string Name
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
			}
		}
	
		#endregion
	}
}
