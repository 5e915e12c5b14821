// Stand-in for the EnhancedScroller plug-in (EnhancedUI): a list that asks its delegate for its
// cells and keeps the cells it stops using for reuse; nothing is laid out or drawn. See the README.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    /// <summary>Base of a cell of the list.</summary>
    public class EnhancedScrollerCellView : MonoBehaviour
    {
    }

    public class EnhancedScroller : MonoBehaviour
    {
        public IEnhancedScrollerDelegate Delegate { get; set; }

        private readonly List<EnhancedScrollerCellView> _cells = new List<EnhancedScrollerCellView>();
        private readonly Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView> _prefabOf = new Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> _recycled = new List<EnhancedScrollerCellView>();

        /// <summary>Asks the delegate for every cell again; the cells shown before are kept for reuse.</summary>
        public void ReloadData()
        {
            foreach (EnhancedScrollerCellView cell in _cells)
            {
                cell.gameObject.SetActive(false);
                _recycled.Add(cell);
            }
            _cells.Clear();

            int count = Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                EnhancedScrollerCellView cell = Delegate.GetCellView(this, i, i);
                cell.transform.SetParent(transform, false);
                cell.gameObject.SetActive(true);
                _cells.Add(cell);
            }
        }

        /// <summary>A cell made from the prefab: one kept for reuse, or a new copy.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView cell = _recycled.Find(c => _prefabOf[c] == cellPrefab);
            if (cell != null)
            {
                _recycled.Remove(cell);
                return cell;
            }
            cell = Instantiate(cellPrefab);
            _prefabOf[cell] = cellPrefab;
            return cell;
        }
    }
}
