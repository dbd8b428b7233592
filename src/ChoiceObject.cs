/*
 * Links one answer control in a survey screen to the survey model: a click records this control's
 * choice, or its input text, as the answer to its question, and after the first frame any child
 * named with Caret is moved last so it draws on top.
 */
using UnityEngine;
using System.Collections;

public class ChoiceObject : MonoBehaviour
{
    public LanriTo.SurveyService.Survey surveyObject = null;
    public LanriTo.SurveyService.Question q = null;
    public LanriTo.SurveyService.Choice c = null;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(MoveCaretToLastChild());
    }

    /// <summary>
    /// Reports the parent object and this control's sibling index before storing the answer.
    /// </summary>
    public void OnClickChoiceButton()
    {
        CloudManager.instance.OnClickFeedbackChoice(transform.parent.gameObject, transform.GetSiblingIndex());
        surveyObject.answer(q, c);
    }

    public void OnSetFreeText()
    {
        surveyObject.answer(q, transform.Find("InputText").GetComponent<UnityEngine.UI.InputField>().text);
    }

    IEnumerator MoveCaretToLastChild()
    {
        yield return new WaitForEndOfFrame();
        GameObject caret = null;

        for (int i = 0; i < transform.childCount; i++)
        {
            string s = transform.GetChild(i).name;
            if (s.Contains("Caret"))
            {
                caret = transform.GetChild(i).gameObject;
                break;
            }
        }

        if (caret != null)
        {
            caret.transform.SetAsLastSibling();
        }
    }
}
