/*
 * Supplies rows for a VirtualList: DummySource labels each of 101 rows with its index,
 * RandomSource gives each of 100 rows a new random number from 0 to 999 whenever it is set, and
 * TestDisplay is the text view both write to.
 */
using UnityEngine;
using VirtualList;
using UnityEngine.UI;

// to create a custom IListSource, implement the following interface
class DummySource : IListSource
{
    public int Count { get { return 101; } }

    public void SetItem(GameObject view, int index)
    {
        var x = view.GetComponent<TestDisplay>();
        if (x != null)
            x.text.text = index.ToString();
    }
}

class RandomSource : IListSource
{
    public int Count { get { return 100; } }

    public void SetItem(GameObject view, int index)
    {
        var x = view.GetComponent<TestDisplay>();
        if (x != null)
            x.text.text = Random.Range(0, 1000).ToString();
    }
}

public class TestDisplay : MonoBehaviour, IViewFor<string>
{
    public Text text;

    public void Set(string value)
    {
        text.text = value;
    }
}
