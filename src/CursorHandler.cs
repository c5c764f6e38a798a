/*
 * Sets the Windows system cursor. The static setters load a standard cursor and raise _isUpdate,
 * and Update reapplies that cursor every frame while the flag is set.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

public class CursorHandler : MonoBehaviour
{
    // Константы для стандартных курсоров
    private const int IDC_ARROW = 32512;
    private const int IDC_IBEAM = 32513; // Курсор для ввода текста
    private const int IDC_HAND = 32649;  // Курсор "рука"

    // Текущий курсор
    private static IntPtr _currentCursor;
    /// <summary>
    /// Set by SetHandCursor and SetIbeamCursor, cleared by ResetCursor.
    /// </summary>
    private static bool _isUpdate = false;

    // Импортируем функции WinAPI
    [DllImport("user32.dll")]
    private static extern IntPtr LoadCursor(int hInstance, int lpCursorName);

    [DllImport("user32.dll")]
    private static extern IntPtr SetCursor(IntPtr hCursor);

    [DllImport("user32.dll")]
    private static extern IntPtr GetCursor();

    private void Start()
    {
        // Устанавливаем курсор на стандартный
        SetCurrentCursor(IDC_ARROW);
    }

    public static void SetHandCursor() => SetCurrentCursor(IDC_HAND);
    public static void SetIbeamCursor() => SetCurrentCursor(IDC_IBEAM);

    public static void ResetCursor()
    {
        // The arrow is loaded, but with the flag cleared Update stops calling SetCursor, so
        // nothing reapplies it.
        _currentCursor = LoadCursor(0, IDC_ARROW); // Сброс на стандартный
        _isUpdate = false;
    }

    private static void SetCurrentCursor(int cursorId)
    {
        // An instance handle of 0 selects the system's predefined cursors by their id.
        _currentCursor = LoadCursor(0, cursorId);
        _isUpdate = true;
    }
    private void Update()
    {
        if (_isUpdate)
        {
            SetCursor(_currentCursor);
        }
    }
}
