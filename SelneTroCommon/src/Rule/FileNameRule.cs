/*
 * Validates a bound file name in WPF by checking the length of the full path it would produce and
 * rejecting characters Windows forbids in file names. Validate runs the length check only when
 * Params carries a non-empty Data path, then runs the character check. ValidationParams supplies
 * that path as a dependency property, so it can be set from markup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace SelneTro.Common.Rule
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class FileNameRule: ValidationRule
    {

        public ValidationParams Params { get; set; }

        /// <summary>
        /// Character class of backslash, forward slash, colon, asterisk, question mark, double
        /// quote, angle brackets and pipe; the doubled quote in the verbatim string is one quote
        /// character.
        /// </summary>
        private string sign = @"[\\/:*?""<>|]";
        /// <summary>
        /// Null or unset values pass. A length failure is reported before the character check, and
        /// an exception in either check is ignored rather than rejecting the value.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                return ValidationResult.ValidResult;
            }

            // A non-string value makes the cast throw in both try blocks, and both exceptions are
            // swallowed, so such a value passes.
            try
            {
                if (Params != null && !string.IsNullOrEmpty(Params.Data))
                {
                    bool falg = ValidationLenght((string)value, Params.Data);
                    if (!falg)
                    {
                        return new ValidationResult(false, "The specified path, file name, or both are too long. The fully qualified file name must be less than 260 characters, and the directory name must be less than 248 characters.");
                    }
                }
            }
            catch (Exception)
            {

            }

            try
            {
                var regex = new Regex(sign);
                var flag = regex.IsMatch((string)value);
                if (flag)
                {
                    // The message shows the regex pattern itself, including its escape
                    // backslashes.
                    return new ValidationResult(false, "The file name cannot contain the following characters:"+sign);
                }
                return ValidationResult.ValidResult;
            }
            catch (Exception)
            {
            }
            return ValidationResult.ValidResult;
        }
        //验证名称长度
        private bool ValidationLenght(string exportName, string exportFull)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SolreVio SelneTro", "output");

            try { 
            var extention = Path.GetExtension(exportFull);
            if (!string.IsNullOrEmpty(exportFull))
            {
                path = Path.GetDirectoryName(exportFull);
            }

            // The candidate path is the directory of Data plus the typed name plus the extension
            // of Data. For example, Data "C:\out\report.xml" and value "jan" give
            // "C:\out\jan.xml", 14 characters, which is under 248 and passes.
            return string.Format("{0}{1}{2}{3}", path, Path.DirectorySeparatorChar, exportName, extention).Length < 248;
            }
            catch
            {
                // Any exception while building the path counts as a failure, so Validate reports
                // the value as too long.
                return false;
            }
        }
    }

    /// <summary>
    /// Because it derives from DependencyObject, Data is a dependency property and can be a binding
    /// target. Its default is an empty string, which makes Validate skip the length check.
    /// </summary>
    public class ValidationParams : DependencyObject
    {
        public string Data
        {
            get { return (string)this.GetValue(DataProperty); }
            set { this.SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(string), typeof(ValidationParams), new FrameworkPropertyMetadata(string.Empty));
    }
}
