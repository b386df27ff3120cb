/*
 * Shows one mutant per level from mc.mutantLevels on a library screen. Awake caches child
 * components by name and hides one of two backgrounds depending on scrollmode, and Update scrolls
 * the dotted texture while scrollmode is on. Each navigation handler changes libraryViewLevel and
 * disables the main buttons. It then fades in, redraws through UpdateLibraryViewSub, fades out and
 * re-enables the buttons.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class LibraryScreenController : MyBehaviour {

	public MainController mc;
	private ImageAnimation mutantAnim;
	private Image alternativeImage;
	/// <summary>
	/// One-based: level 1 reads mutantLevels[0]. The handlers change it with no bounds check; the
	/// range is held only by hiding the navigation buttons at each end.
	/// </summary>
	[HideInInspector] public int libraryViewLevel;
	public List<Sprite> alternativeBackgrounds;

	public bool scrollmode = true;
	/// <summary>
	/// The offset grows with Time.time, so at 4 seconds it is (-2, -2).
	/// </summary>
	private float libraryScreenBackgroundScrollSpeed = -0.5f;
	private Renderer backDotPlainRenderer;

	private Text charaStatus;
	private Text aboutChara;
	private Button current, next, prev;

	private void Awake () {
		// The Find calls below resolve names relative to this root, so it must be set first.
		SetFindRoot (gameObject.transform);
		mutantAnim = Find<ImageAnimation> ("mutantAnim");
		alternativeImage = Find<Image> ("Image_alt");
		charaStatus = Find<Text> ("Text_CharaStatus");
		aboutChara = Find<Text> ("ScrollTextPanel_AboutChara/Text");
		current = Find<Button> ("SpriteButton_current");
		prev = Find<Button> ("SpriteButton_prev");
		next = Find<Button> ("SpriteButton_next");
		backDotPlainRenderer = Find<Renderer>("back_dot_plain");

		if (!scrollmode) {
			Find ("back_dot_plain").SetActive (false);
		} else {
			Find ("back_lib").SetActive (false);
		}
		// Prepares the overlay that FadeIn and FadeOut use in the navigation handlers.
		FadeInit (mc.whitePlain);
	}
	private void Start () {
	}
	private void Update () {
		if (scrollmode) {
			if (gameObject.activeInHierarchy) {
				var mx = Time.time * libraryScreenBackgroundScrollSpeed;
				backDotPlainRenderer.material.SetTextureOffset ("_MainTex", new Vector2 (mx, mx));
			}
		}
	}

	public void OnLibraryPrev () {
		// The level changes before the fade so the redraw inside the callback reads the new value.
		// The buttons stay disabled until FadeOut completes, which blocks repeated taps.
		libraryViewLevel--;
		SetChildrenButtonStatus (false);
		FadeIn (() => {
			UpdateLibraryViewSub ();
			FadeOut (() => {
				SetChildrenButtonStatus(true);
			});
		});
	}

	public void OnLibraryNext () {
		libraryViewLevel++;
		SetChildrenButtonStatus (false);
		FadeIn (() => {
			UpdateLibraryViewSub ();
			FadeOut (() => {
				SetChildrenButtonStatus(true);
			});
		});
	}

	public void OnLibraryCurrent () {
		libraryViewLevel = mc.level;
		SetChildrenButtonStatus (false);
		FadeIn (() => {
			UpdateLibraryViewSub ();
			FadeOut (() => {
				SetChildrenButtonStatus(true);
			});
		});
	}

	public void SetChildrenButtonStatus (bool flag) {
		mc.SetMainButtonState(flag);
	}

	/// <summary>
	/// -1 means keep the current libraryViewLevel.
	/// </summary>
	public void UpdateLibraryViewSub (int newLevel = -1) {
		if (newLevel != -1) {
			libraryViewLevel = newLevel;
		}

		Mutant mutant = mc.mutantLevels [libraryViewLevel - 1];

		RectTransform rectTransform = mutantAnim.gameObject.GetComponent<RectTransform> ();
		// A mutant size of (0.5, 0.75) gives a scale of (1, 1.5, 1).
		rectTransform.localScale = new Vector3 (mutant.size.x * 2, mutant.size.y * 2, 1);

		// Count >= level keeps index level - 1 in range, so a count of 3 at level 3 reads index 2.
		// Without a sprite for this level, the previous background stays.
		if (alternativeBackgrounds != null
			&& alternativeBackgrounds.Count >= libraryViewLevel
			&& alternativeBackgrounds[libraryViewLevel - 1] != null) {
			Find<SpriteRenderer> ("back_lib").sprite = alternativeBackgrounds [libraryViewLevel - 1];
		}

		if (mutant.alternativeImage == null) {
			mutantAnim.gameObject.SetActive(true);
			alternativeImage.gameObject.SetActive (false);
			mutantAnim.sprites = mutant.walkLeftSprites;
			// The duration is counted in 60 fps frames, so 6 gives 0.1 seconds per frame.
			mutantAnim.intervalSec = 1f / 60f * mutant.walkAnimationDuration;
			mutantAnim.image.color=new Color (mutant.color.r, mutant.color.g, mutant.color.b, 1);
			mutantAnim.Play ();
		} else {
			mutantAnim.gameObject.SetActive(false);
			alternativeImage.gameObject.SetActive (true);
			alternativeImage.sprite = mutant.alternativeImage;
			alternativeImage.transform.localScale = new Vector3 (mutant.alternativeImageSize.x, mutant.alternativeImageSize.y, 1);
		}

		// Fills the placeholders of the current-language template with this mutant's values.
		charaStatus.text = charaStatus.GetComponent<i18nText> ().GetCurrentLangDefaultText ()
			.Replace("[level]", libraryViewLevel.ToString())
			.Replace("[strength]", mutant.libStrength.ToString())
			.Replace("[length]", mutant.libLength.ToString())
			.Replace("[weight]", mutant.libWeight.ToString());
		aboutChara.text = aboutChara.GetComponent<i18nText> ().GetCurrentLangDefaultText ()
			.Replace("[detail]", mutant.gameObject.GetComponent<Text>().text);
		// 1 is the top. The reset is repeated at end of frame by MyLateUpdate, after layout has
		// resized the new text.
		aboutChara.gameObject.transform.parent.GetComponent<ScrollRect> ().verticalNormalizedPosition = 1;

		StartCoroutine (MyLateUpdate ());
		// Current and next are hidden when viewing mc.level, and prev is hidden at level 1.
		current.gameObject.SetActive (libraryViewLevel != mc.level);
		prev.gameObject.SetActive (libraryViewLevel != 1);
		next.gameObject.SetActive (libraryViewLevel != mc.level);
	}

	IEnumerator MyLateUpdate() {
		yield return new WaitForEndOfFrame ();
		aboutChara.gameObject.transform.parent.GetComponent<ScrollRect> ().verticalNormalizedPosition = 1;
	}
}
