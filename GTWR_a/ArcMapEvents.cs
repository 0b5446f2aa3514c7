using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;

namespace GTWR_a
{
  /// <summary>
  /// This static class provides access to members of IArcMap suitable for an Add-In
  /// which is loaded into that application.
  /// It also provides access to some events which are not provided by the hosting process.
  /// </summary>
  internal static class ArcMap
  {
    private static IApplication s_app = null;
    private static IDocumentEvents_Event s_docEvent;

    public static IApplication Application
    {
      get
      {
        // The value is cached only once it is found. While no IMxApplication hook is registered
        // this stays null, and the lookup runs again on the next read.
        if (s_app == null)
          s_app = Internal.AddInStartupObject.GetHook<IMxApplication>() as IApplication;
        return s_app;
      }
    }

    public static IMxDocument Document
    {
      get
      {
        return Application != null ? Application.Document as IMxDocument : null;
      }
    }

    public static IMxApplication ThisApplication
    {
      get
      {
        return Application as IMxApplication;
      }
    }

    /// <summary>
    /// The IDockableWindowManager interface allows docking windows created by an add-in to
    /// be shown, hidden, activated, deactivated or closed.
    /// </summary>
    public static IDockableWindowManager DockableWindowManager
    {
      get
      {
        return Application as IDockableWindowManager;
      }
    }

    public static IDocumentEvents_Event Events
    {
      get
      {
        // This is re-read from Document on every access, so callers get the current document's
        // events. It is null when there is no document or application.
        s_docEvent = Document as IDocumentEvents_Event;
        return s_docEvent;
      }
    }
  }
}
