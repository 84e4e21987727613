/*
 * Switches between tutorial categories and scrolls to their sections. OpenCategory hides every
 * category's content and submenus, shows the chosen one with its active button, and scrolls all
 * its sections to the top. OpenSection then scrolls one section of the current category to its
 * stored position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class TutorialUI : MonoBehaviour
  {
    public TutorialCategory[] categories;
    TutorialCategory currentCategory;

    [System.Serializable]
    public class TutorialCategory
    {
      public GameObject activeButton;
      public GameObject inactiveButton;
      public GameObject submenus;
      public GameObject content;
      public CategorySection[] sections;
    }

    [System.Serializable]
    public class CategorySection
    {
      public ScrollRect scrollRect;
      public float position;
    }

    public void OpenCategory(int index)
    {
      var category = categories[index];
      foreach(var p in categories) {
        p.content.SetActive(false);
        if (p.activeButton != null)
          p.activeButton.SetActive(false);
        if (p.inactiveButton != null)
          p.inactiveButton.SetActive(true);
        if (p.submenus != null)
          p.submenus.SetActive(false);
      }
      category.content.SetActive(true);
      category.activeButton.SetActive(true);
      category.inactiveButton.SetActive(false);
      if (category.submenus != null)
        category.submenus.SetActive(true);

      currentCategory = category;

      // A normalized position of 1 is the top of the scroll view.
      foreach(var section in currentCategory.sections) {
        section.scrollRect.verticalNormalizedPosition = 1f;
      }
    }

    public void OpenSection(int index)
    {
      // Ignored until a category has been opened.
      if (currentCategory == null) {
        return;
      }

      var section = currentCategory.sections[index];
      section.scrollRect.verticalNormalizedPosition = section.position;
    }

  }
}
