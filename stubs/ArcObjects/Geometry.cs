// Stand-in for ArcObjects (ESRI.ArcGIS.Geometry): points and the spatial references that GTWR names.
namespace ESRI.ArcGIS.Geometry
{
    public interface IPoint
    {
        double X { get; set; }
        double Y { get; set; }
        void PutCoords(double X, double Y);
    }

    public class Point : IPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public void PutCoords(double X, double Y) { this.X = X; this.Y = Y; }
    }

    public interface IPolygon
    {
    }

    public interface IEnvelope
    {
    }

    public enum esriGeometryType
    {
        esriGeometryPoint,
        esriGeometryLine,
        esriGeometryPolyline,
        esriGeometryPolygon
    }

    public interface ISpatialReference
    {
    }

    public class UnknownCoordinateSystemClass : ISpatialReference
    {
    }

    public interface IProjectedCoordinateSystem : ISpatialReference
    {
    }

    public interface ISpatialReferenceFactory
    {
        IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int projType);
    }

    public class SpatialReferenceEnvironmentClass : ISpatialReferenceFactory
    {
        /// <summary>
        /// The projection code is ignored here and an empty system with no parameters is returned,
        /// unlike ArcObjects, which builds the predefined projected coordinate system that the code
        /// names.
        /// </summary>
        public IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int projType) { return new ProjectedCoordinateSystem(); }

        private class ProjectedCoordinateSystem : IProjectedCoordinateSystem
        {
        }
    }
}
