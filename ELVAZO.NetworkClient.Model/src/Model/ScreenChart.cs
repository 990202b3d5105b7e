/*
 * A screen element that adds only a chart type to ScreenElement.
 */
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenChart : ScreenElement
    {
        public ChartType ChartType { get; set; }

        public ScreenChart() { }
    }
}
