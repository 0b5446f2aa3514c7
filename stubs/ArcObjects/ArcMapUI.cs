// Stand-in for ArcObjects (ESRI.ArcGIS.ArcMapUI): the ArcMap document and its focus map.
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxApplication
    {
    }

    public interface IDocumentEvents_Event
    {
    }

    public interface IMxDocument
    {
        IMap FocusMap { get; }
        IActiveView ActiveView { get; }
    }

    public class MxDocumentClass : IMxDocument
    {
        public IMap FocusMap { get; } = new MapClass();
        public IActiveView ActiveView { get { return (IActiveView)FocusMap; } }
    }
}
