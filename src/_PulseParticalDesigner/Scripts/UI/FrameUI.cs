/*
 * Button for one frame in the frame list: it keeps a frame number, shows it, and passes select,
 * duplicate and delete requests for that number to the grid manager.
 */
using _PulseParticalDesigner.Scripts.Grid;
using TMPro;
using UnityEngine;

namespace _PulseParticalDesigner.Scripts.UI
{
    public class FrameUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI frameIDText;
        [SerializeField] private GameObject deleteFrameButton;
        [SerializeField] private int id;

        private void Update()
        {
            // Checked every frame, so the delete button shows only while the parent holds more
            // than two children.
            deleteFrameButton.SetActive(transform.parent.childCount > 2);
        }

        public void SetID(int id)
        {
            this.id = id;
            // D3 pads to three digits, so id 7 shows as 007 and also names the object 007.
            frameIDText.text = id.ToString("D3");
            gameObject.name = id.ToString("D3");
        }

        public int ReturnID()
        {
            return id;
        }

        public void SelectFrame()
        {
            PulseParticalGridManager.PulseParticalGridManagerInstance.SelectFrame(id);
        }

        public void DuplicateFrame()
        {
            PulseParticalGridManager.PulseParticalGridManagerInstance.DuplicateFrame(id);
        }

        public void DeleteFrame()
        {
            PulseParticalGridManager.PulseParticalGridManagerInstance.DeleteFrame(id, true);
        }
    }
}
