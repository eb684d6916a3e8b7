using System;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI.Components
{
    /// <summary>
    /// A button with its label.
    /// </summary>
    public class NpButton : Button
    {
        public Text Text;
    }

    /// <summary>
    /// A row of nodes with one selected; the previous and next buttons move the selection, and the
    /// view glides to it unless told to skip.
    /// </summary>
    public class Carousel : MonoBehaviour
    {
        public Button PreviousButton;
        public Button NextButton;

        private int capacity;
        private int selectedNode;
        private float position;

        public event Action<int> OnSelectionChanged;

        protected virtual void Awake()
        {
            PreviousButton.onClick.AddListener(() => SetSelectedNode((selectedNode + capacity - 1) % capacity));
            NextButton.onClick.AddListener(() => SetSelectedNode((selectedNode + 1) % capacity));
        }

        protected virtual void Update()
        {
            position = Mathf.Lerp(position, selectedNode, Time.deltaTime * 10f);
        }

        public void SetCapacity(int count, int index)
        {
            capacity = count;
            SetSelectedNode(index);
        }

        /// <summary>
        /// Nodes outside the capacity are ignored.
        /// </summary>
        public void SetSelectedNode(int index)
        {
            if (index < 0 || index >= capacity)
            {
                return;
            }

            selectedNode = index;
            OnSelectionChanged?.Invoke(index);
        }

        public void SkipLerping()
        {
            position = selectedNode;
        }
    }
}
