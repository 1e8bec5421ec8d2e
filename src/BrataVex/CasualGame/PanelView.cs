using UnityEngine;


namespace BrataVex.CasualGame
{
    /// <summary>
    /// Shows the linked panels while this panel is active and hides them when it is disabled
    /// </summary>
    public class PanelView : MonoBehaviour
    {
        [SerializeField] private GameObject[] otherPanels;

        public void OnEnable()
        {
            // Runs on every enable, including the first. Every entry must be assigned, or
            // SetActive throws.
            for (int i = 0; i < otherPanels.Length; i++)
            {
                otherPanels[i].SetActive(true);
            }
        }

        public void OnDisable()
        {
            for (int i = 0; i < otherPanels.Length; i++)
            {
                otherPanels[i].SetActive(false);
            }
        }
    }
}
