// Stand-in for ArcObjects (ESRI.ArcGIS.Framework): the host program implements IApplication.
namespace ESRI.ArcGIS.Framework
{
    public interface IApplication
    {
        /// <summary>
        /// Typed object here; ArcObjects types it IDocument.
        /// </summary>
        object Document { get; }
    }

    public interface IDockableWindowManager
    {
    }
}
