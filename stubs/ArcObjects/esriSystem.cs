// Stand-in for ArcObjects (ESRI.ArcGIS.esriSystem): only the members that GTWR calls.
namespace ESRI.ArcGIS.esriSystem
{
    public interface UID
    {
        object Value { get; set; }
    }

    public class UIDClass : UID
    {
        public object Value { get; set; }
    }
}
