// Stand-in for TextMeshPro: the UI text component, of which the game only switches enabled.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour { }
}
