using System;
using System.Collections.Generic;
using System.IO;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ViewModel;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Content
{
    // sets the static MediaImagePropertyType.Instance.MediaManager, which BlocksActionPad(Slider)Tests and KeyValueServiceTests also set (??=)
    [Collection("IoC")]
    public class ActionPadJsonTests
    {
        [Fact]
        public void PanelWithTabButtonSliderLabelAndColorPickerSerialisesForTheWebUi()
        {
            var tab = new ApTabData { ID = "tab-1", Text = "Stage" };
            tab.Items.Add("button-1");
            var panel = new ApContentData { PageNumber = 2, ShowTab = true, PageId = "page-1" };
            panel.Items = new List<ApTabData> { tab };

            var button = new ApButtonData
            {
                ID = "button-1",
                ParentID = "tab-1",
                Text = "Go",
                TextHAlignMode = ApHorizontalAlignmentMode.Right,
                TextVAlignMode = ApVerticalAlignmentMode.Bottom,
                ActiveBackgroundImageStyleMode = ApArrangementMode.Stretch
            };
            var slider = new ApSliderData { ID = "slider-1", MinValue = 0, MaxValue = 255, StepValue = 5, OrientationMode = ApSliderOrientationMode.Vertical };
            var label = new ApLabelData { ID = "label-1", Text = "Dimmer" };
            var picker = new ApColorPickerData { ID = "picker-1" };

            string panelJson = JsonHelper.Serialize(panel);
            Assert.Contains("\"tabpages\":[", panelJson);
            Assert.Contains("\"items\":[\"button-1\"]", panelJson);
            Assert.Contains("\"PageNumber\":2", panelJson);

            string buttonJson = JsonHelper.Serialize(button);
            Assert.Contains("\"TextHAlign\":\"Right\"", buttonJson);
            Assert.Contains("\"TextVAlign\":\"Bottom\"", buttonJson);
            Assert.Contains("\"ParentID\":\"tab-1\"", buttonJson);

            string sliderJson = JsonHelper.Serialize(slider);
            Assert.Contains("\"MaxValue\":255", sliderJson);
            Assert.Contains("\"StepValue\":5", sliderJson);

            Assert.Contains("\"Text\":\"Dimmer\"", JsonHelper.Serialize(label));
            Assert.Contains("\"ID\":\"picker-1\"", JsonHelper.Serialize(picker));

            var back = JsonHelper.Deserialize<ApButtonData>(buttonJson);
            Assert.Equal(ApHorizontalAlignmentMode.Right, back.TextHAlignMode);
            Assert.Equal(ApArrangementMode.Stretch, back.ActiveBackgroundImageStyleMode);
            Assert.Equal("Go", back.Text);
        }

        private sealed class NoPropertyControl : IActionPadPropertyControl
        {
            public string GetCategoryType(string name) => null;
            public string GetCategoryGuid(string name) => null;
            public string GetPropertyValue(string categoryName, ContentObjectPropertyDescriptor propertyDescriptor) => null;
            public string GetPropertyValue(string categoryName, string propertyName) => null;
            public string GetPropertyIdentifer(string categoryName, string propertyName) => null;
            public string GetTabpageNamebyAbsolute(string name) => null;
            public string GetTabpageName(string name, string tabId) => null;
            public string GetTabpageNamebyType(string name, string tabId) => null;
            public string GetTabpageNamebyRelative(string name, string tabId) => null;
            public bool IsRuntimeProperty(string categoryName, string propertyName) => false;
            public ColorActionObject GetColorActionObject(string name) => null;
        }

        [Fact]
        public void SliderOfTheShowIsWrittenToJsonAndFollowsItsProperties()
        {
            ContentTestSetup.Prepare();
            var media = new MediaManager(Path.Combine(Path.GetTempPath(), "torverex-ap-" + Guid.NewGuid().ToString("N")));
            MediaImagePropertyType.Instance.MediaManager = media;
            var content = new DesignTimeContent("Show");
            var slider = content.CreateObject(ApSlider.Type);
            slider.SetPropertyValue(ApSlider.PropertyMaxValue, 200.0);
            var viewModel = new ApSliderViewModelFactory(new NoPropertyControl(), media).CreateInstance(slider);
            viewModel.Initialize();

            var data = JsonHelper.Deserialize<ApSliderData>(viewModel.Json);
            Assert.Equal(200.0, data.MaxValue);

            slider.SetPropertyValue(ApSlider.PropertyMaxValue, 80.0);
            Assert.Equal(80.0, JsonHelper.Deserialize<ApSliderData>(viewModel.Json).MaxValue);
            Directory.Delete(media.LibraryRootPath, true);
        }

        [Fact]
        public void TabLabelAndColorPickerOfTheShowAreWrittenToJsonAndFollowTheirProperties()
        {
            ContentTestSetup.Prepare();
            var media = new MediaManager(Path.Combine(Path.GetTempPath(), "torverex-ap-" + Guid.NewGuid().ToString("N")));
            MediaImagePropertyType.Instance.MediaManager = media;
            try
            {
                var content = new DesignTimeContent("Show");
                var control = new NoPropertyControl();
                var tab = content.CreateObject(ApTab.Type);
                tab.SetPropertyValue(ApBasic.PropertyId, "tab-1");
                tab.SetPropertyValue(ApTab.PropertyText, "Stage");
                var label = content.CreateObject(ApLabel.Type);
                label.SetPropertyValue(ApBasic.PropertyParentId, "tab-1");
                var picker = content.CreateObject(ApColorPicker.Type);

                var tabModel = new ApTabViewModelFactory(control, media).CreateInstance(tab);
                var labelModel = new ApLabelViewModelFactory(control, media).CreateInstance(label);
                var pickerModel = new ApColorPickerViewModelFactory(control, media).CreateInstance(picker);
                tabModel.Initialize();
                labelModel.Initialize();
                pickerModel.Initialize();

                var tabData = JsonHelper.Deserialize<ApTabData>(tabModel.Json);
                Assert.Equal("tab-1", tabData.ID);
                Assert.Equal("Stage", tabData.Text);
                Assert.Equal("tab-1", JsonHelper.Deserialize<ApLabelData>(labelModel.Json).ParentID);

                var updates = new List<string>();
                labelModel.ApScriptContentUpdatedViewModel += (s, e) => updates.Add(e.Json);
                label.SetPropertyValue(ApLabel.PropertyText, "Dimmer");
                Assert.Equal("Dimmer", JsonHelper.Deserialize<ApLabelData>(Assert.Single(updates)).Text);

                var red = new ProPhotoColor(1f, 0f, 0f, 1f);
                picker.SetPropertyValue(ApBasicColorPicker.PropertyColor, red);
                Assert.Equal(red, JsonHelper.Deserialize<ApColorPickerData>(pickerModel.Json).Default.Color);

                // What the web UI sends back lands in the show's objects.
                var edited = JsonHelper.Deserialize<ApColorPickerData>(pickerModel.Json);
                edited.HsvColor = "120,1,1";
                pickerModel.Initialize(JsonHelper.Serialize(edited));
                Assert.Equal("120,1,1", picker.GetPropertyValue(ApBasicColorPicker.PropertyHsv));
                Assert.Equal(red, picker.GetPropertyValue(ApBasicColorPicker.PropertyColor));
            }
            finally
            {
                Directory.Delete(media.LibraryRootPath, true);
            }
        }

        [Fact]
        public void UnknownAlignmentNameFromTheWebUiIsRejected()
        {
            string json = JsonHelper.Serialize(new ApButtonData { ID = "b", TextHAlignMode = ApHorizontalAlignmentMode.Center }).Replace("\"TextHAlign\":\"Center\"", "\"TextHAlign\":\"Middle\"");

            Assert.ThrowsAny<Exception>(() => JsonHelper.Deserialize<ApButtonData>(json));
        }
    }
}
