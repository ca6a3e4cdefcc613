/*
 * On Awake, finds the GameManager by its tag and caches the sibling queue, save and load
 * controllers, giving them one place to reach each other.
 */
using UnityEngine;

public class PersistencyManager : MonoBehaviour
{
    public GameManager gameManager;
    public QueueHttpController queueHttpController;
    public SaveWindowController saveWindowController;
    public LoadWindowController loadWindowController;

    private void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        queueHttpController = GetComponent<QueueHttpController>();
        saveWindowController = GetComponent<SaveWindowController>();
        loadWindowController = GetComponent<LoadWindowController>();
    }
}
