namespace GTWR_a
{
    /// <summary>
    /// The add-in's button: opens the GTWR dialog.
    /// </summary>
    public class GTWR : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        protected override void OnClick()
        {
            // global:: is needed because a plain GTWR here names this class, not the namespace.
            new global::GTWR.GTWR_Dialog().Show();
        }

        protected override void OnUpdate()
        {
            Enabled = ArcMap.Application != null;
        }
    }
}
