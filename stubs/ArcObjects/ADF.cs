// Stand-in for ArcObjects (ESRI.ArcGIS.ADF): releases the objects whose lifetime it manages.
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.ADF
{
    public class ComReleaser : IDisposable
    {
        private readonly List<object> managed = new List<object>();

        public void ManageLifetime(object o) { managed.Add(o); }

        public void Dispose()
        {
            foreach (object o in managed)
                (o as IDisposable)?.Dispose();
            managed.Clear();
        }
    }
}
