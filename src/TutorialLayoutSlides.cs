/*
 * Shows a knowledge-base topic as numbered slides. Init loads a KnowledgeBaseData asset by topic
 * id from Resources and shows the first slide. Each slide's title and description come from
 * localized keys built from the asset name, and its image comes from the asset. Back and Next move
 * within the loaded slides, using either the on-screen buttons or the gamepad D-pad. Init must run
 * before navigating, because the slide data lives only in m_Data.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialLayoutSlides : TutorialLayout
{
    [SerializeField]
    private GameObject _buttons;

    [SerializeField]
    private TextMeshProUGUI _textNumber;

    [SerializeField]
    private Button _backButton, _nextButton;

    [SerializeField]
    private GameObject _backButtonController, _nextButtonController;

    [SerializeField]
    private Button _exitButton;

    [SerializeField]
    TextMeshProUGUI m_Title;

    [SerializeField]
    RawImage m_CurrentImage;

    [SerializeField]
    TextMeshProUGUI m_Description;

    GameObject _currentLayout;

    int _currentSlideIndex;

    int _numberOfSlides;

    KnowledgeBaseData m_Data;

    void Awake()
    {
        // Click listeners are added only when all three buttons are assigned.
        if (_backButton && _nextButton && _exitButton)
        {
            _backButton.onClick.AddListener(() => Back());
            _nextButton.onClick.AddListener(() => Next());
        }
        else
        {
            Debug.LogError("Slides,buttons: setup isn't correct");
        }
    }

    /// <summary>
    /// Replaces the base Update without calling it, so the base countdown does not run for slides.
    /// Gamepad input is polled only while a controller is active.
    /// </summary>
    protected override void Update()
    {
        if (ControllerSupport.Instance.IsActive())
        {
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Left))
            {
                Next();
            }
            if (ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_DPad_Right))
            {
                Back();
            }
        }
    }

    /// <summary>
    /// Stepping back from slide 0 makes the index -1, which is clamped back to 0 without redrawing.
    /// </summary>
    void Back()
    {
        _currentSlideIndex--;
        if (_currentSlideIndex < 0)
        {
            _currentSlideIndex = 0;
        }
        else
        {
            ActivateSlide(_currentSlideIndex);
        }
    }

    /// <summary>
    /// On the last of 3 slides the index becomes 3, which is greater than 2, so it is clamped back
    /// to 2 and nothing is redrawn.
    /// </summary>
    void Next()
    {
        _currentSlideIndex++;
        if (_currentSlideIndex > _numberOfSlides - 1)
        {
            _currentSlideIndex = _numberOfSlides - 1;
        }
        else
        {
            ActivateSlide(_currentSlideIndex);
        }
    }

    void Exit()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the zero-based index as one-based. Index 0 of 3 slides reads "1/3".
    /// </summary>
    private void SetCurrentNumberOfSlides(int number)
    {
        _textNumber.text = string.Format("{0}/{1}", number + 1, _numberOfSlides);
    }

    void ActivateSlide(int index)
    {
        _currentSlideIndex = index;
        // For slide index 1, the description key is the asset name followed by "_2". The title key
        // is the same for every slide.
        m_Title.text = LocalizedTexts.Get(m_Data.name + "_Title");
        m_Description.text = LocalizedTexts.Get(m_Data.name + "_" + (_currentSlideIndex + 1));
        m_CurrentImage.texture = m_Data.GetSlideImage(_currentSlideIndex);

        // The disclaimer is appended only when both the topic data and the current version data
        // ask for it.
        if (m_Data.FullVersionDisclaimer)
        {
            if (Version.Instance.GetVersionData.FullVersionDisclaimer)
            {
                m_Description.text += "<br><br>" + LocalizedTexts.Get("FullVersionDisclaimer");
            }
        }

        SetCurrentNumberOfSlides(_currentSlideIndex);
    }

    /// <summary>
    /// Resets the index on enable but does not redraw. The visible slide changes only through Init
    /// or navigation.
    /// </summary>
    protected override void ResetLayout()
    {
        base.ResetLayout();
        _currentSlideIndex = 0;
    }

    void Clear()
    {
        m_Data = null;
        _numberOfSlides = 0;
    }

    /// <summary>
    /// Returns false and logs an error when the asset cannot be loaded; Clear has already emptied
    /// the old data. With a single slide, both button pairs and the counter are hidden. Which pair
    /// of buttons shows depends on whether a controller is active at the time of this call.
    /// </summary>
    public bool Init(string sTopicID)
    {
        Clear();

        m_Data = Resources.Load<KnowledgeBaseData>("KnowledgeBase/" + sTopicID);
        if (m_Data != null)
        {
            _numberOfSlides = m_Data.SlideCount;

            _nextButton.gameObject.SetActive(_numberOfSlides > 1
                && ControllerSupport.Instance.IsActive() == false);

            _backButton.gameObject.SetActive(_numberOfSlides > 1
                && ControllerSupport.Instance.IsActive() == false);

            _nextButtonController.SetActive(_numberOfSlides > 1
                && ControllerSupport.Instance.IsActive());

            _backButtonController.SetActive(_numberOfSlides > 1
                && ControllerSupport.Instance.IsActive());

            _textNumber.enabled = _numberOfSlides > 1;

            ActivateSlide(0);

            return true;
        }
        else
        {
            Debug.LogError("Unable to load Resources/KnowledgeBase/" + sTopicID);
            return false;
        }
    }
}
