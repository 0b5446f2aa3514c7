/*
 * Holds fixed name and ID strings for the add-in and its components. It also has a string
 * extension that turns an ID text into an ArcObjects UID, so the host can find a component by its
 * ID.
 */
using System;
using ESRI.ArcGIS.esriSystem;

namespace GTWR_a
{
	internal static class ThisAddIn
	{
        internal static string Name {get {return "GTWR_Beta";}}
        internal static string AddInID { get { return "{10d87f63-4327-4a85-a7e9-ef6ac97f5106}"; } }
        internal static string Company { get { return "ALRADOR SYNEVIA"; } }
        internal static string Version { get { return "1.0"; } }
        internal static string Description { get { return "GTWR"; } }
        internal static string Author { get { return "ALRADOR"; } }
        internal static string Date { get { return "2016/5/1"; } }

		/// <summary>
		/// Extension method that wraps the given text in a new UIDClass by setting its Value. It
		/// lets an ID string such as IDs.GTWR be passed wherever ArcObjects expects a UID.
		/// </summary>
		internal static UID ToUID(this string id)
		{
			UID uid = new UIDClass();
			uid.Value = id;
			return uid;
		}

		/// <summary>
		/// Contains the IDs of all the components defined in this AddIn.
		/// </summary>
		internal class IDs
		{
			internal static string GTWR { get { return "ALRADOR_SYNEVIA_GTWR_a_GTWR"; } }
			internal static string ShowHelp { get { return "help"; } }
		}

	}
}
