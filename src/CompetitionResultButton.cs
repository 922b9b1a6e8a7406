/*
 * Fills one leaderboard row from a student JSON node: rank, name, and either the score out of 100
 * or, when the result is zero, an elimination label on a half-transparent red background.
 */
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionResultButton : MonoBehaviour
{
    public void SetResult(JSONNode student, int position)
    {
        transform.Find("Position").Find("Text").GetComponent<TextMeshProUGUI>().text = position.ToString();
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = student["name"];
        if (student["result"] == 0)
        {
            transform.GetComponent<Image>().color = new Color(1, 0, 0, 0.5f);
            transform.Find("Result").GetComponent<TextMeshProUGUI>().text = "Eliminé";
            return;
        }

        transform.Find("Result").GetComponent<TextMeshProUGUI>().text = student["result"] + "/100";
    }
}
