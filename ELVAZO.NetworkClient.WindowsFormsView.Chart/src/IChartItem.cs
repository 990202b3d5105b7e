/*
 * One chart entry: a legend label and its plotted value.
 */
using System;

namespace ELVAZO.NetworkClient.WindowsFormsView.Chart {
    public interface IChartItem {
        String Text { get; }
        double Value { get; }
    }
}
