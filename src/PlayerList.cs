/*
 * Queues player names and applies them in Update. Each added name becomes a copy of the Text
 * template under this object, and each removed name destroys the child with equal text. At most
 * one of each is applied per frame, in queue order.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System;
using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerList : MonoBehaviour
{
    public Text prefab;

    LinkedList<string> playersToAdd;
    LinkedList<string> playersToRemove;

    /// <summary>
    /// Each queue is created on first use.
    /// </summary>
    public void AddPlayer(string name)
    {
        if (playersToAdd == null)
            playersToAdd = new LinkedList<string>();
        playersToAdd.AddLast(name);
    }

    public void RemovePlayer(string name)
    {
        if (playersToRemove == null)
            playersToRemove = new LinkedList<string>();
        playersToRemove.AddLast(name);
    }

    private void Update()
    {
        if (playersToAdd != null && playersToAdd.Count > 0)
        {
            Text newPrefab = Instantiate(prefab, transform);
            newPrefab.text = playersToAdd.First.Value;
            newPrefab.gameObject.SetActive(true);
            playersToAdd.RemoveFirst();
        }

        if (playersToRemove != null && playersToRemove.Count > 0)
        {
            // If no child matches the first queued name, that name stays at the head and is
            // checked again next frame, so later removals wait behind it.
            foreach (Transform prefab in transform)
            {
                if (prefab.GetComponent<Text>().text.Equals(playersToRemove.First.Value))
                {
                    Destroy(prefab.gameObject);
                    playersToRemove.RemoveFirst();
                    break;
                }
            }
        }
    }
}
