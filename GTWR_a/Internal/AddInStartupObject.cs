using ESRI.ArcGIS.Desktop.AddIns;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;

namespace GTWR_a.Internal
{
  /// <summary>
  /// Declares GTWR_a as an AddInEntryPoint AddInStartupObject so that it can be imported as an Add-In 
  /// in the host environments specified for this add-in (i.e. any environment which supports COM).
  /// </summary>
  [DebuggerNonUserCode()]
    [StartupObject]
  public sealed class AddInStartupObject : AddInEntryPoint
  {
    private List<object> m_addinHooks = null;
    private static AddInStartupObject _sAddInHostManager;
    /// <summary>
    /// Add-in startup object must have a public parameterless constructor.
    /// It should not have other public members. This does not apply to static members.
    /// Member data that requires initialization should be handled within the Initialize method.
    /// This is where initialization of member data should be done.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public AddInStartupObject()
    {
    }

    /// <summary>
    /// AddInEntryPoint.Initialize method is called when the add-ins are loaded during startup. (do not have to implement)
    /// The Initialize method should include all the actions necessary in order to bring up the add-in into a ready state.
    /// The hook allows us to get the host application and do things like subscribe to document opening events.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerNonUserCode()]
    protected override bool Initialize(object hook)
    {
      // Returns true only for the first instance. Later instances register their hook with that
      // instance instead.
      bool first_time = false;

      // Make sure we do NOT create a new instance every time the AddIn is loaded.
      if (_sAddInHostManager == null)
      {
        first_time = true;
        // GetHook and GetThis read only this first instance, so only its m_addinHooks list is ever
        // filled.
        _sAddInHostManager = this;
        m_addinHooks = new List<object>();
        m_addinHooks.Add(hook);
      }
      else
      {
        // Later instances keep their own list null. A hook already in the shared list is not added
        // again.
        if (!_sAddInHostManager.m_addinHooks.Contains(hook))
          _sAddInHostManager.m_addinHooks.Add(hook);
      }
      return first_time;
    }

    /// <summary>
    /// AddInEntryPoint.Shutdown method is called when the add-ins are unloaded. (do not have to implement)
    /// The Shutdown method should clean up resources and perform other actions so that the add-in can be unloaded cleanly.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerNonUserCode()]
    protected override void Shutdown()
    {
      // Shutdown the AddIn object.
      _sAddInHostManager = null;
      // GetHook returns null from here on until Initialize runs again and starts a new list.
      m_addinHooks = null;
    }

    /// <summary>
    /// AddInStartupObject.GetHook method provides access to the host application's objects through the hook.
    /// This is useful for opening documents, getting the current selection, or handling events.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerNonUserCode()]
    internal static T GetHook<T>() where T : class
    {
      // Return the first object encountered in the hooks which can be cast to T.
      if (_sAddInHostManager != null)
      {
        // Hooks are searched in the order they were registered, so the earliest match for T wins.
        foreach (var o in _sAddInHostManager.m_addinHooks)
        {
          if (o is T)
            return o as T;
        }
      }
      // Since T is a class, this is null when no hook matches or nothing is initialized.
      return default(T);
    }

    public static AddInStartupObject GetThis()
    {
       return _sAddInHostManager;
    }
  }
}
