/*
 * Each frame, copies an image's enabled state onto the child text, if one is set.
 */
using UnityEngine;
using TMPro;

public class EnableInChild : MonoBehaviour
{
	[SerializeField]
	UnityEngine.UI.Image self;

	[SerializeField]
	TextMeshProUGUI child;

	void Update()
	{
		if(child != null)
			child.enabled = self.enabled;
	}
}
