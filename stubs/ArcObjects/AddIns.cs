// Stand-in for ArcObjects (ESRI.ArcGIS.Desktop.AddIns): the base classes that ArcMap loads an add-in through.
// The host calls the protected members, as ArcMap's add-in framework does.
using System;

namespace ESRI.ArcGIS.Desktop.AddIns
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
    }

    public abstract class AddInEntryPoint
    {
        protected virtual bool Initialize(object hook) { return true; }
        protected virtual void Shutdown() { }
    }

    public abstract class Button
    {
        protected bool Enabled { get; set; } = true;
        protected virtual void OnClick() { }
        protected virtual void OnUpdate() { }
    }
}
