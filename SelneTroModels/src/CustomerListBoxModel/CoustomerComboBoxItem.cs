/*
 * Pairs a caption with a value for a combo box, in a string form and a generic form, and ToString
 * returns the value (or an empty string when it is null), so the item's text is its value rather
 * than its caption.
 */
namespace SelneTro.Models.CustomerListBoxModel
{
    public class CoustomerComboBoxItem
    {
        public string DisplayValue { get; set; }
        public string SelectedValue { get; set; }

        public CoustomerComboBoxItem(string dispalyValue,string selectedValue)
        {
            DisplayValue = dispalyValue;
            SelectedValue = selectedValue;
        }

        public override string ToString()
        {
            return SelectedValue??"";
        }
    }

    public class CoustomerComboBoxItem<T>
    {
        public string DisplayValue { get; set; }
        public T SelectedValue { get; set; }

        public CoustomerComboBoxItem(string dispalyValue, T selectedValue)
        {
            DisplayValue = dispalyValue;
            SelectedValue = selectedValue;
        }

        public override string ToString()
        {
            return SelectedValue == null ? "" : SelectedValue.ToString();
        }
    }
}
