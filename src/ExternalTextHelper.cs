/*
 * On Awake, replaces a UI Text's content with the external string for overrideKey. If overrideKey
 * is empty, the Text's own authored content is used as the key.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Text))]
public class ExternalTextHelper : MonoBehaviour
{
	[SerializeField] private string overrideKey = string.Empty;

	private void Awake()
	{
		UnityEngine.UI.Text targetText = GetComponent<UnityEngine.UI.Text>();
		if (string.IsNullOrEmpty(overrideKey)) {
			targetText.text = ExternalTextAssets.GetText(targetText.text);
		} else {
			targetText.text = ExternalTextAssets.GetText(overrideKey);
		}
	}

	private void Update()
	{
	}
}
