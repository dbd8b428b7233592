/*
 * Drives the boarding dialog. SetConfirmInformation loads the docked ship's marine count and
 * proposes sending half. The slider, the held plus and minus buttons, and the 50/75/100% buttons
 * then adjust amountMarinesToSend while keeping the text and slider in step. Confirm gives the
 * target and marine count to the hangar matching the selected focus button, subtracts the marines
 * from the ship, launches fighters, closes the menu and unpauses. Cancel clears the toggle and
 * unpauses without sending anyone.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoardingConfirm : MonoBehaviour
{
    public GameObject selectedFocusButton;
    public GameObject targetUnit;
    public int unitAmountMarines;
    public Text amountMarinesNumberText;
    public Text amountMarinesToSendText;
    public Slider marinesAmountSlider;
    public GameObject marinesTooLow;
    public GameObject parentShipSpriteToHangar;
    
    /// <summary>
    /// Kept as a float so held buttons can add fractional steps each frame; only its whole part is
    /// shown or sent.
    /// </summary>
    private float amountMarinesToSend;

    private bool plusButtonIsPressed;
    private bool minusButtonIsPressed;

    /// <summary>
    /// Uses unscaled time because the game is paused while the dialog is open; holding a button
    /// changes the count by about six per second.
    /// </summary>
    void Update() {
        if(plusButtonIsPressed) {
            // Rises while the whole part is at most one below the total, so it can end on the
            // total itself even though the slider stops one lower. For example, with a total of
            // 10, a value of 9.95 becomes about 10.05 and shows 10.
            if((int)amountMarinesToSend <= unitAmountMarines-1) {
                amountMarinesToSend += Time.unscaledDeltaTime * 6.0f;
                amountMarinesToSendText.text = ((int)amountMarinesToSend).ToString();
                marinesAmountSlider.value = ((int)amountMarinesToSend);
            }
        }

        if(minusButtonIsPressed) {
            // Falls only while the whole part exceeds 1 and is floored at 1, so holding minus
            // never offers zero marines.
            if((int)amountMarinesToSend > 1) {
                amountMarinesToSend -= Time.unscaledDeltaTime * 6.0f;
                if((int)amountMarinesToSend <= 0) {
                    amountMarinesToSend = 1.0f;
                }
                amountMarinesToSendText.text = ((int)amountMarinesToSend).ToString();
                marinesAmountSlider.value = ((int)amountMarinesToSend);
            }
        }        
    }    

    public void OnClickBoardingConfirm() {
        // Ships with five or fewer marines can't board; the warning is shown and nothing else
        // changes.
        if(unitAmountMarines <= 5) {
            marinesTooLow.SetActive(true);
        }
        else {
            FocusController.instance.SetColorFocused(selectedFocusButton);
            // The focus button's sibling index picks the matching entry in focusHangarsList, so
            // button order and list order must agree.
            FocusController.instance.focusHangarsList[selectedFocusButton.transform.GetSiblingIndex()].GetComponent<playerHangar>().hangarFocusTarget = targetUnit;
            FocusController.instance.focusHangarsList[selectedFocusButton.transform.GetSiblingIndex()].GetComponent<playerHangar>().amountMarinesForBoarder = (int)amountMarinesToSend;
            parentShipSpriteToHangar.GetComponent<ShipUnit>().amountMarines -= (int)amountMarinesToSend;
            parentShipSpriteToHangar.GetComponent<ShipUnit>().UpdateMarinesBar();
            FocusController.instance.focusHangarsList[selectedFocusButton.transform.GetSiblingIndex()].GetComponent<playerHangar>().launchFighter = true;
            FocusController.instance.focusHangarsList[selectedFocusButton.transform.GetSiblingIndex()].GetComponent<playerHangar>().SetFocusSpecificAllExistingFighters();
            UIVisibilityManager.instance.boardingConfirmMenu.SetActive(false);
            PauseScript.instance.UnPauseAndReturnToPrevious();
        }
    }
    public void OnClickBoardingCancel() {
        marinesTooLow.SetActive(false);
        selectedFocusButton.GetComponent<Toggle>().isOn = false;
        UIVisibilityManager.instance.boardingConfirmMenu.SetActive(false);
        UIVisibilityManager.instance.SetDarkeningPanel();
        PauseScript.instance.UnPauseAndReturnToPrevious();
    }
    public void SetConfirmInformation() {
        unitAmountMarines = parentShipSpriteToHangar.GetComponent<ShipUnit>().amountMarines;
        amountMarinesNumberText.text = unitAmountMarines.ToString();
        // Integer division, so 7 marines propose 3.
        amountMarinesToSend = unitAmountMarines / 2;
        amountMarinesToSendText.text = amountMarinesToSend.ToString();

        // The slider tops out one below the total, so dragging always leaves at least one marine
        // aboard.
        marinesAmountSlider.maxValue = unitAmountMarines-1;
        marinesAmountSlider.value = amountMarinesToSend;

        marinesTooLow.SetActive(false);
    }

    public void OnPressPlusButton() {
        plusButtonIsPressed = true;
    }
    public void OnReleasePlusButton() {
        plusButtonIsPressed = false;
    }
    public void OnPressMinusButton() {
        minusButtonIsPressed = true;
    }
    public void OnReleaseMinusButton() {
        minusButtonIsPressed = false;
    }
    public void OnSliderValueChanged() {
        // Ignored while a button is held, because Update writes the slider itself and the clamped
        // slider value would otherwise overwrite the count.
        if(!plusButtonIsPressed && !minusButtonIsPressed) {
            amountMarinesToSend = (int)marinesAmountSlider.value;
            amountMarinesToSendText.text = amountMarinesToSend.ToString();
        }
    }
    public void OnClick50PercentButton() {
        // Truncated toward zero: 50% of 5 marines gives 2.
        amountMarinesToSend = (int)(unitAmountMarines * 0.50f);
        amountMarinesToSendText.text = ((int)amountMarinesToSend).ToString();
        marinesAmountSlider.value = ((int)amountMarinesToSend);
    }
    public void OnClick75PercentButton() {
        // 75% of 10 marines gives 7.
        amountMarinesToSend = (int)(unitAmountMarines * 0.75f);
        amountMarinesToSendText.text = ((int)amountMarinesToSend).ToString();
        marinesAmountSlider.value = ((int)amountMarinesToSend);
    }
    public void OnClick100PercentButton() {
        // Set before the amount: the slider stops one below the total and its change callback would reset it.
        marinesAmountSlider.value = unitAmountMarines;
        amountMarinesToSend = (int)(unitAmountMarines * 1.00f);
        amountMarinesToSendText.text = ((int)amountMarinesToSend).ToString();
    }
}
