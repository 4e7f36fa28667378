/*
 * A bindable view model for one text element of a template, wrapping a Text object. Each property
 * stores a backing field and raises a change notification through SetProperty. TransformText
 * builds a model from a Text by copying its values straight into the backing fields and keeping
 * the Text itself. TransformTextInfo later writes only the content and current font size back onto
 * that same Text and returns it. The two must be called in that order: the parameterless
 * constructor leaves the wrapped Text unset.
 */
using System;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Base;
using SelneTro.Models.Model.Templates;
using System.Windows;

namespace WelteTra.Modules.TemplateModule
{
    public class TextInfoModel : ViewModelBase
    {
        private double marginLeftForImage;
        public double MarginLeftForImage
        {
            get { return marginLeftForImage; }
            // The name passed to SetProperty must match the property name exactly, because
            // bindings listen for that string; the same holds for every setter below.
            set { SetProperty(ref marginLeftForImage, value, "MarginLeftForImage"); }
        }
        private double marginTopForImage;
        public double MarginTopForImage
        {
            get { return marginTopForImage; }
            set { SetProperty(ref marginTopForImage, value, "MarginTopForImage"); }
        }
        private double fontWidth;
        public double FontWidth
        {
            get { return fontWidth; }
            set { SetProperty(ref fontWidth, value, "FontWidth"); }
        }
        private double fontHeight;
        public double FontHeight
        {
            get { return fontHeight; }
            set { SetProperty(ref fontHeight, value, "FontHeight"); }
        }
        private double angle;
        public double Angle
        {
            get { return angle; }
            set { SetProperty(ref angle, value, "Angle"); }
        }
        private bool isBold;
        public bool IsBold
        {
            get { return isBold; }
            set { SetProperty(ref isBold, value, "IsBold"); }
        }
        private string fontFamily;
        public string FontFamily
        {
            get { return fontFamily; }
            set { SetProperty(ref fontFamily, value, "FontFamily"); }
        }
        private string fontColor;
        public string FontColor
        {
            get { return fontColor; }
            set { SetProperty(ref fontColor, value, "FontColor"); }
        }
        private string fontAlignment;
        public string FontAlignment
        {
            get { return fontAlignment; }
            set { SetProperty(ref fontAlignment, value, "FontAlignment"); }
        }
        private bool isWrap;
        public bool IsWrap
        {
            get { return isWrap; }
            set { SetProperty(ref isWrap, value, "IsWrap"); }
        }
        private bool isShadow;
        public bool IsShadow
        {
            get { return isShadow; }
            set { SetProperty(ref isShadow, value, "IsShadow"); }
        }
        private string fontContent;
        public string FontContent
        {
            get { return fontContent; }
            set { SetProperty(ref fontContent, value, "FontContent"); }
        }
        /// <summary>
        /// Filled from the Text's WholeScaleForEdit, not from a field of the same name.
        /// </summary>
        private double scaleForEdit;
        public double ScaleForEdit
        {
            get { return scaleForEdit; }
            set { SetProperty(ref scaleForEdit, value, "ScaleForEdit"); }
        }
        private double maxFontSize;
        public double MaxFontSize
        {
            get { return maxFontSize; }
            set { SetProperty(ref maxFontSize, value, "MaxFontSize"); }
        }
        private double minFontSize;
        public double MinFontSize
        {
            get { return minFontSize; }
            set { SetProperty(ref minFontSize, value, "MinFontSize"); }
        }
        /// <summary>
        /// Of the three size values, only this one is copied back to the Text by TransformTextInfo;
        /// the maximum and minimum are read-only mirrors in practice.
        /// </summary>
        private double curFontSize;
        public double CurFontSize
        {
            get { return curFontSize; }
            set { SetProperty(ref curFontSize, value, "CurFontSize"); }
        }
        private String marginToEdit;
        public String MarginToEdit
        {
            get { return marginToEdit; }
            set { SetProperty(ref marginToEdit, value, "MarginToEdit"); }
        }
        /// <summary>
        /// Built from the left and top image margins with zero right and bottom. For example,
        /// MarginLeftForImage 12 and MarginTopForImage 30 give Thickness(12, 30, 0, 0).
        /// </summary>
        private Thickness marginToImage;
        public Thickness MarginToImage
        {
            get { return marginToImage; }
            set { SetProperty(ref marginToImage, value, "MarginToImage"); }
        }

        /// <summary>
        /// Holds the very Text instance passed to TransformText, not a copy, so changes written
        /// back through TransformTextInfo are visible to anyone else holding that Text.
        /// </summary>
        private Text text;

        public TextInfoModel()
        {

        }

        public static TextInfoModel TransformText(Text text)
        {

            // The initializer assigns backing fields rather than properties, so no change
            // notifications fire while the model is being built.
            return new TextInfoModel()
            {
                angle = text.Angle,
                curFontSize = text.FontSize,
                fontColor = text.FontColor,
                fontContent = text.FontContent,
                fontFamily = text.FontFamily,
                fontHeight = text.Height,
                fontWidth = text.Width,
                isBold = text.IsBold,
                isShadow = text.IsShadow,
                isWrap = text.IsWrap,
                marginLeftForImage = text.MarginLeftForImage,
                marginTopForImage = text.MarginTopForImage,
                maxFontSize = text.MaxFontSize,
                minFontSize = text.MinFontSize,
                scaleForEdit = text.WholeScaleForEdit,
                fontAlignment = text.TextAlignment,
                marginToEdit = text.MarginToEdit,
                marginToImage = new Thickness(text.MarginLeftForImage, text.MarginTopForImage, 0, 0),
                text = text
            };
        }
        /// <summary>
        /// Returns the same Text object the model was created from, after updating it in place.
        /// Edits to angle, colour, margins, wrap, shadow and the other properties stay only in the
        /// model.
        /// </summary>
        public static Text TransformTextInfo(TextInfoModel textInfo)
        {
            textInfo.text.FontContent = textInfo.FontContent;
            // Reads the backing field directly, which holds the same value as the CurFontSize
            // property.
            textInfo.text.FontSize = textInfo.curFontSize;
            return textInfo.text;
        }
    }
}
