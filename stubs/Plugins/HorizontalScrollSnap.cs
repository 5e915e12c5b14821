// Stand-in for the UnityEngine.UI.Extensions plug-in's HorizontalScrollSnap (a paging scroll view),
// written from the app's calls: the pages are the object's children, and a page change raises the
// start, page-changed and end events at once (no scrolling). See the README.
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        public int StartingScreen;
        public UnityEvent OnSelectionChangeStartEvent = new UnityEvent();
        public UnityEvent<int> OnSelectionPageChangedEvent = new UnityEvent<int>();
        public UnityEvent<int> OnSelectionChangeEndEvent = new UnityEvent<int>();

        private int _currentPage = -1;

        public int CurrentPage
        {
            get { return _currentPage < 0 ? StartingScreen : _currentPage; }
        }

        public GameObject[] ChildObjects
        {
            get
            {
                var pages = new GameObject[transform.childCount];
                for (int i = 0; i < pages.Length; i++)
                    pages[i] = transform.GetChild(i).gameObject;
                return pages;
            }
        }

        public void ChangePage(int page)
        {
            if (page < 0 || page >= transform.childCount || page == CurrentPage)
                return;
            OnSelectionChangeStartEvent.Invoke();
            _currentPage = page;
            OnSelectionPageChangedEvent.Invoke(page);
            OnSelectionChangeEndEvent.Invoke(page);
        }

        public void NextScreen()
        {
            ChangePage(CurrentPage + 1);
        }
    }
}
