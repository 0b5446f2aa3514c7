// Stand-in for ArcObjects (ESRI.ArcGIS.Carto): layers, standalone tables and the map that holds them.
// Nothing is drawn: the host lists the map's contents instead.
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer
    {
        string Name { get; set; }
        bool Visible { get; set; }
    }

    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; set; }
    }

    public interface IGeoFeatureLayer : IFeatureLayer
    {
    }

    public class FeatureLayerClass : IGeoFeatureLayer
    {
        public string Name { get; set; }
        public bool Visible { get; set; }
        public IFeatureClass FeatureClass { get; set; }
    }

    public interface IStandaloneTable
    {
        string Name { get; }
        ITable Table { get; set; }
    }

    public class StandaloneTableClass : IStandaloneTable
    {
        public string Name { get { return ((IDataset)Table).Name; } }
        public ITable Table { get; set; }
    }

    public interface IStandaloneTableCollection
    {
        int StandaloneTableCount { get; }
        IStandaloneTable get_StandaloneTable(int Index);
        void AddStandaloneTable(IStandaloneTable table);
    }

    public interface IMap
    {
        int LayerCount { get; }
        ILayer get_Layer(int Index);
        void AddLayer(ILayer Layer);
    }

    public enum esriViewDrawPhase
    {
        esriViewGeography
    }

    public interface IActiveView
    {
        IMap FocusMap { get; }
        IEnvelope Extent { get; set; }
        IEnvelope FullExtent { get; set; }
        void ContentsChanged();
        void Refresh();
        void PartialRefresh(esriViewDrawPhase phase, object data, IEnvelope envelope);
    }

    public class MapClass : IMap, IActiveView, IStandaloneTableCollection
    {
        private readonly List<ILayer> layers = new List<ILayer>();
        private readonly List<IStandaloneTable> tables = new List<IStandaloneTable>();

        public int LayerCount { get { return layers.Count; } }
        public ILayer get_Layer(int Index) { return layers[Index]; }
        public void AddLayer(ILayer Layer) { layers.Add(Layer); }

        public int StandaloneTableCount { get { return tables.Count; } }
        public IStandaloneTable get_StandaloneTable(int Index) { return tables[Index]; }
        public void AddStandaloneTable(IStandaloneTable table) { tables.Add(table); }

        public IMap FocusMap { get { return this; } }
        public IEnvelope Extent { get; set; }
        public IEnvelope FullExtent { get; set; }
        /// <summary>
        /// These three methods have empty bodies here, so unlike ArcObjects no ContentsChanged
        /// event is raised and no view is redrawn; calling them only keeps callers compiling.
        /// </summary>
        public void ContentsChanged() { }
        public void Refresh() { }
        public void PartialRefresh(esriViewDrawPhase phase, object data, IEnvelope envelope) { }
    }
}
