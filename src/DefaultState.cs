/*
 * Start records every scene object's active flag and every TMP input field's text, and ResetState
 * restores both.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DefaultState : MonoBehaviour
{
    private List<GameObject> _gameObjects = new();
    /// <summary>
    /// _inputs and _texts are filled in pairs, so index j in one matches index j in the other.
    /// </summary>
    private List<TMP_InputField> _inputs = new();
    private List<string> _texts = new();
    /// <summary>
    /// Same order as _gameObjects, index for index.
    /// </summary>
    private bool[] _active;

    public void Start()
    {
        _gameObjects = UtilGetAllObjects.GetAllSceneObjects();
        _active = new bool[_gameObjects.Count];

        for (int i = 0; i < _gameObjects.Count; i++)
        {
            _active[i] = _gameObjects[i].activeSelf;
        }

        for (int i = 0; i < _gameObjects.Count; i++)
        {
            if (_gameObjects[i].TryGetComponent(out TMP_InputField inputField))
            {
                _inputs.Add(inputField);
                _texts.Add(inputField.text);
            }
        }
    }
    

    public void ResetState()
    {
        // Only objects found in Start are restored, and this method assumes Start has already run.
        for (int i = 0; i < _gameObjects.Count; i++)
        {
            _gameObjects[i].SetActive(_active[i]);
        }

        for (int j = 0; j < _inputs.Count; j++)
        {
            _inputs[j].text = _texts[j];
        }
    }
}
