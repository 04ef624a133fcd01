/*
 * Builds a fresh GameObject and returns the DataContextView component attached to it.
 */
using UnityEngine;

namespace BelnoRix
{
    public class DataContextFactory {
        public DataContextFactory() { }

        public static DataContextView CreateView()
        {
            var go = new GameObject("DataContextView");
            return go.AddComponent<DataContextView>();
        }
    }
}
