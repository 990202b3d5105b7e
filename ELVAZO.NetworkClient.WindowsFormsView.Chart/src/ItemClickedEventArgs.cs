/*
 * Carries the clicked chart item to ItemClicked handlers; the item is fixed when the arguments are
 * created.
 */
using System;

namespace ELVAZO.NetworkClient.WindowsFormsView.Chart {
    public class ItemClickedEventArgs : EventArgs {
        private IChartItem item;

        public IChartItem Item {
            get { return item; }
            private set { item = value; }
        }

        public ItemClickedEventArgs(IChartItem item) {
            this.Item = item;
        }
    }
}
