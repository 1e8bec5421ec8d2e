/*
 * Shows one status type as an icon with a number, and pulses the icon when the number changes.
 * InitIcon sets the type and loads a sprite by the type's name. BattlePanel.RefreshRoot calls
 * UpdateIcon for icons whose type matches.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Kernal;

public class StatusIcon : MonoBehaviour
{
    public Image IconImage;
    public TextMeshProUGUI NumText;

    private GlobalParameters.StatusType _CurType;

    public GlobalParameters.StatusType CurType
    {
        get
        {
            return _CurType;
        }
        set
        {
            _CurType = value;
        }
    }

    public void InitIcon(GlobalParameters.StatusType st)
    {
        CurType = st;
        // The path is built from the enum name, so a sprite under Sprites/Icon must exist for each
        // type used.
        IconImage.sprite = ResourcesManager.GetInstance().LoadResource<Sprite>("Sprites/Icon/" + st.ToString(), true);
    }

    public void UpdateIcon(int lnum)
    {
        NumText.text = lnum.ToString();
        UpdateEffect();
    }

    private bool IsScale;

    private void UpdateEffect()
    {
        // While a pulse is running, updates change the text but do not restart the animation. The
        // flag clears only after the shrink back to scale 1 completes.
        if (!IsScale)
        {
            IsScale = true;
            IconImage.transform.DOScale(1.2f, 0.15f).OnComplete(()=> 
            {
                IconImage.transform.DOScale(1f, 0.3f).OnComplete(()=> 
                {
                    IsScale = false;
                });
            });
        }
    }


}
