/*
 * An on-screen keyboard for a username and password pair. Start finds three child panels by name
 * and fills them with one key per string in the three arrays. Each key press goes to whichever
 * field the Select methods last marked. ToggleSpecial swaps the two letter panels for the symbol
 * panel. Keys are lowercased before being appended, and Delete removes the last character of the
 * marked field.
 */
using TMPro;
using UnityEngine;
using Lean.Gui;
using UnityEngine.UI;

public class Keyboard : MonoBehaviour
{
    public TMP_InputField usernameInputField;
    public TMP_InputField passwordInputField;

    public GameObject buttonPrefab;
    /// <summary>
    /// Starts false, so input goes to the username field until SelectPasswordInputField is called.
    /// </summary>
    private bool _isPasswordFocused;

    private readonly string[] _buttons1 = 
    {
        "1", "2", "3", "4", "5", "6", "7", "8", "9", "0",
        "A", "Z", "E", "R", "T", "Y", "U", "I", "O", "P",
        "Q", "S", "D", "F", "G", "H", "J", "K", "L", "M"
        
    };
    
    private readonly string[] _buttons2 = 
    {
        "W", "X", "C", "V", "B", "N"
        
    };
    
    private readonly string[] _buttons3 = 
    {
        "@", "#", "$", "ç", "!", "?", ":", ";", 
        ".", ",", "(", ")", "-", "_", "+", "=", "*", "/", "%"
        
    };

    private bool _isSpecial;
    
    private Transform _keyboard1;
    private Transform _keyboard2;
    private Transform _keyboard3;

    void Start()
    {
        // The child names must match exactly, because CreateKeyboard and ToggleSpecial use these
        // transforms directly.
        _keyboard1 = transform.Find("nums_letters");
        _keyboard2 = transform.Find("letters");
        _keyboard3 = transform.Find("special");
        
        CreateKeyboard();
    }

    void CreateKeyboard()
    {
        foreach (var button in _buttons1)
        {
            var key = Instantiate(buttonPrefab, _keyboard1);
            key.GetComponentInChildren<Text>().text = button;
            // Each closure captures its own per-iteration label, so every key sends the text it
            // displays.
            key.GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                // Add a text to the username or password field
                AddTextToInput(button);
            });
        }
        
        foreach (var button in _buttons2)
        {
            var key = Instantiate(buttonPrefab, _keyboard2);
            key.GetComponentInChildren<Text>().text = button;
            key.GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                // Add a text to the username or password field
                AddTextToInput(button);
            });
        }
        
        foreach (var button in _buttons3)
        {
            var key = Instantiate(buttonPrefab, _keyboard3);
            key.GetComponentInChildren<Text>().text = button;
            key.GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                // Add a text to the username or password field
                AddTextToInput(button);
            });
        }
        
        // The initial panel state matches _isSpecial being false.
        _keyboard1.gameObject.SetActive(true);
        _keyboard2.gameObject.SetActive(true);
        _keyboard3.gameObject.SetActive(false);
    }

    public void SelectUsernameInputField()
    {
        _isPasswordFocused = false;
    }
    
    public void SelectPasswordInputField()
    {
        _isPasswordFocused = true;
    }

    public void ToggleSpecial()
    {
        // The two letter panels are always in the opposite state to the symbol panel.
        _isSpecial = !_isSpecial;

        _keyboard1.gameObject.SetActive(!_isSpecial);
        _keyboard2.gameObject.SetActive(!_isSpecial);
        _keyboard3.gameObject.SetActive(_isSpecial);
    }

    public void AddSpace()
    {
        AddTextToInput(" ");
    }

    public void Delete()
    {
        if (_isPasswordFocused)
        {
            if (passwordInputField.text.Length > 0)
            {
                // Drops the last character, for example "abc" becomes "ab". The length check
                // avoids Substring(0, -1) on an empty field.
                passwordInputField.text = passwordInputField.text.Substring(0, passwordInputField.text.Length - 1);
            }
        }
        else
        {
            if (usernameInputField.text.Length > 0)
            {
                usernameInputField.text = usernameInputField.text.Substring(0, usernameInputField.text.Length - 1);
            }
        }
    }

    private void AddTextToInput(string text)
    {
        // Keys are labelled in upper case but insert lower case, so "A" inserts "a". Digits and
        // symbols pass through unchanged.
        text = text.ToLower();
        if (_isPasswordFocused)
        {
            // Text is always appended at the end, whatever the caret position.
            passwordInputField.text += text;
        }
        else
        {
            usernameInputField.text += text;
        }
    }
}
