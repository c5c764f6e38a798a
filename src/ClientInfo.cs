/*
 * Keeps the signed-in user's id, name and image paths on a static instance, which Start sets and
 * Initialization fills.
 */
using UnityEngine;

public class ClientInfo : MonoBehaviour
{
    public static ClientInfo Instance { get; private set; }

    public string Username;
    public int Id;
    public string PathImage;
    public string PathBanner;

    /// <summary>
    /// Instance stays null until this component's Start has run.
    /// </summary>
    public void Start() => Instance = this;

    public void Initialization(int id, string name, string pathImage, string pathBanner)
    {
        Id = id;
        Username = name;
        PathImage = pathImage;
        PathBanner = pathBanner;
    }
}
