/*
 * Selects Reload's layout: Bar gives per-item columns, Pie a 3D pie.
 */
namespace ELVAZO.NetworkClient.WindowsFormsView.Chart {
    public enum ChartType {
        Bar,
        Pie
    }
}
