/*
 * Base for the personal-records form of the pre-summary overlay. Awake attaches a
 * PersonalRecordsScreenController, and Initialize sends Save and Skip clicks to it. SetData picks
 * a singular or plural title from the record count, shows the screenshot and passes the texture,
 * activity and records on to the controller.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.PersonalRecords.Model;
using UnityEngine;

namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public abstract class PersonalRecordsScreenBase : PreSummaryScreen
  {
    private PersonalRecordsScreenController controller;

    protected override string AnalyticsBaseInteractionId => PersonalRecordsScreenController.AnalyticsBaseInteractionId;

    protected override string AnalyticsBaseUiId => PersonalRecordsScreenController.AnalyticsBaseUiId;

    protected override void Awake()
    {
      base.Awake();
      controller = AddComponent<PersonalRecordsScreenController>();
    }

    protected override void Initialize()
    {
      base.Initialize();

      SaveButton.OnClick.AddListener(controller.Save);
      SkipButton.OnClick.AddListener(controller.Skip);
    }

    public void SetData(Texture2D texture, ActivityData activityData, IList<PersonalRecordItem> records)
    {
      // More than one record gives the plural title; one or zero records give the singular one. A
      // null records list throws here.
      TitleLabel.Text = records.Count > 1 ? I18n.Other.Get("personalRecordsTitleLabel") : I18n.Other.Get("personalRecordTitleLabel");
      TitleLabel.TrimSize();

      SetScreenshot(texture);
      controller.SetData(texture, activityData, records);
    }
  }
}
