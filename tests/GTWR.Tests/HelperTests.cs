/*
 * Calls the add-in's feature and layer helpers directly, writing real shapefiles into a per-test
 * temporary folder and reading them back with NetTopologySuite to check geometry types, field
 * names and values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GTWR_a;
using MathNet.Numerics.LinearAlgebra;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace GTWR.Tests
{
    /// <summary>The helpers that the add-in keeps beside the dialog's path, working on real shapefiles through the stand-in.</summary>
    public class HelperTests : IDisposable
    {
        private readonly string folder = Observations.Folder();

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FeatureHelpersAddPointsAFieldAndItsValues()
        {
            // After the helpers run, the file holds these names with a as #a, followed by
            // Intercept and the added field, as the final check expects.
            List<string> names = new List<string> { "Residual", "Predicted", "Observed", "a" };
            IFeatureClass points = ArcengineRelated.CreatePointFeatureClass(folder, "pts", ref names);
            foreach (double x in new[] { 1.5, 7.0 })
            {
                IPoint point = new ESRI.ArcGIS.Geometry.Point();
                // Putting each point at (x, -x) makes its X coordinate easy to check after reading
                // the file back.
                point.PutCoords(x, -x);
                ArcengineRelated.AddFeatureToFeatureClass(point, points);
            }
            ArcengineRelated.AddField(points, "extra", "extra", esriFieldType.esriFieldTypeDouble);
            Assert.Contains("extra", Shapefile.ReadAllFeatures(Path.Combine(folder, "pts.shp"))[0].Attributes.GetNames());
            // Row i of the matrix fills feature i and column j the j-th named field: feature 0
            // gets #a 1 and extra 2, feature 1 gets 3 and 4.
            ArcengineRelated.SetFieldValue(new List<string> { "#a", "extra" }, Matrix<float>.Build.DenseOfArray(new float[,] { { 1, 2 }, { 3, 4 } }), points);

            var features = Shapefile.ReadAllFeatures(Path.Combine(folder, "pts.shp"));
            Assert.Equal(new[] { "Residual", "Predicted", "Observed", "#a", "Intercept", "extra" }, features[0].Attributes.GetNames());
            Assert.Equal(new[] { 1.5, 7.0 }, features.Select(f => f.Geometry.Coordinate.X));
            Assert.Equal(new[] { 1.0, 3.0 }, features.Select(f => (double)f.Attributes["#a"]));
            Assert.Equal(new[] { 2.0, 4.0 }, features.Select(f => (double)f.Attributes["extra"]));
        }

        [Fact]
        public void FeatureClassHelpersCreateShapefilesOfTheirGeometryType()
        {
            GTWR_P.CreatePolygonFeatureClass(null, folder, "zones");
            IWorkspace workspace = new ShapefileWorkspaceFactoryClass().OpenFromFile(folder, 0);
            GTWR_P.CreateFeatureClass(workspace, "lines", new UnknownCoordinateSystemClass(), esriFeatureType.esriFTSimple, esriGeometryType.esriGeometryLine, null, null, null, "");

            // The shapefile header shows the geometry type each helper created: polygon for zones,
            // polyline for the line class.
            Assert.Equal(ShapeType.Polygon, Shapefile.GetShapeType(Path.Combine(folder, "zones.shp")));
            Assert.Equal(ShapeType.PolyLine, Shapefile.GetShapeType(Path.Combine(folder, "lines.shp")));
            // A second class under an existing name must throw exactly System.Exception, since
            // Assert.Throws does not accept subclasses.
            Assert.Throws<Exception>(() => GTWR_P.CreateFeatureClass(workspace, "lines", null, esriFeatureType.esriFTSimple, esriGeometryType.esriGeometryLine, null, null, null, ""));
        }

        [Fact]
        public void GetLayerFindsALayerByName()
        {
            MapClass map = new MapClass();
            ILayer layer = new FeatureLayerClass { Name = "pts" };
            map.AddLayer(new FeatureLayerClass { Name = "other" });
            map.AddLayer(layer);

            // GetLayer returns the very layer instance with that name, or null when none matches.
            Assert.Same(layer, new GTWR_Form().GetLayer(map, "pts"));
            Assert.Null(new GTWR_Form().GetLayer(map, "none"));
        }
    }
}
