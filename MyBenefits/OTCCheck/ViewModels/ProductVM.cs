/*
 * Turns one product lookup result into bindable display state for a Xamarin.Forms view. The
 * constructor copies the response fields through the public setters. Those setters reshape values
 * as they go: a placeholder image, a fixed eligibility sentence with its colors, "N/A" for missing
 * text, and padded prices. Each setter raises PropertyChanged with the property's name. Some
 * setters also assign other properties, so one assignment can notify several bindings. Most string
 * setters ignore null or empty input, so a property that gets nothing keeps its default value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MyBenefits.Services.Models;
using Xamarin.Forms;

namespace OTCCheck.ViewModels
{
    public class ProductVM : INotifyPropertyChanged
    {
        private List<Wallet> wallets;
        /// <summary>
        /// The list is swapped as a whole, and only that swap raises a change; a List does not
        /// report items added or removed later.
        /// </summary>
        public List<Wallet> Wallets { get => wallets;set { wallets = value; OnPropertyChanged("Wallets"); } }

        private bool disclaimerVisibility;
        /// <summary>
        /// Besides direct assignment, the ElegibleTitle setter sets this to true for an eligible
        /// product and false otherwise.
        /// </summary>
        public bool DisclaimerVisibility { get => disclaimerVisibility; set { disclaimerVisibility = value; OnPropertyChanged("DisclaimerVisibility"); } }

        private string imgSource;
        public string ImgSource { get => imgSource; set {
                // Null or empty input returns early: the field keeps its previous value and no
                // change is raised. Most string setters below follow the same rule.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // Any value containing "default" as a case-sensitive substring becomes the bundled
                // no-image file name.
                if (value.Contains("default"))
                {
                    imgSource = "no_image.png";
                }
                else
                {
                    imgSource = value;
                }
                
                OnPropertyChanged("ImgSource"); } }
        private string prodTitle;
        public string ProdTitle { get => prodTitle; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                prodTitle = value; OnPropertyChanged("ProdTitle"); } }
        private string nationsID;
        public string NationsID { get => nationsID; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                nationsID = value; OnPropertyChanged("NationsID"); } }
        private string elegibleTitle;
        public string ElegibleTitle { get => elegibleTitle; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // Only the exact string "eligible" takes this branch; any other non-empty text is
                // treated as not eligible.
                if (value == "eligible")
                {
                    elegibleTitle = "Product is eligible for purchase.";
                    this.DisclaimerVisibility = true;
                    // The chained assignment gives the title and the balance text the same color.
                    // The not-eligible branch leaves BenefitsBalTextColor unchanged.
                    ElegibleTitleColor = BenefitsBalTextColor = Color.FromHex("#0FA91C");
                    EligibiityColor = Color.FromHex("#EBF3EC");
                }
                else
                {
                    elegibleTitle = "Product is not eligible for purchase.";
                    this.DisclaimerVisibility = false;
                    ElegibleTitleColor = Color.FromHex("#BA0C2F");
                    EligibiityColor = Color.FromHex("#FEDDDC");
                }
                // The disclaimer and color changes are raised before this one, so a listener
                // reacting to ElegibleTitle already sees them updated.
                OnPropertyChanged("ElegibleTitle"); } }
        private Color eligibiityColor;
        public Color EligibiityColor { get => eligibiityColor; set { eligibiityColor = value; OnPropertyChanged("EligibiityColor"); } }
        private Color elegibleTitleColor;
        public Color ElegibleTitleColor { get => elegibleTitleColor; set { elegibleTitleColor = value; OnPropertyChanged("ElegibleTitleColor"); } }
        private bool benefitsBalImgVisibility;
        public bool BenefitsBalImgVisibility { get => benefitsBalImgVisibility; set { benefitsBalImgVisibility = value; OnPropertyChanged("BenefitsBalImgVisibility"); } }
        private string benefitsBalText;
        public string BenefitsBalText { get => benefitsBalText; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                benefitsBalText = value; OnPropertyChanged("BenefitsBalText"); } }
        private Color benefitsBalTextColor;
        public Color BenefitsBalTextColor { get => benefitsBalTextColor; set { benefitsBalTextColor = value; OnPropertyChanged("BenefitsBalTextColor"); } }
        private bool benefitsBalTextVisibility;
        public bool BenefitsBalTextVisibility { get => benefitsBalTextVisibility; set { benefitsBalTextVisibility = value; OnPropertyChanged("BenefitsBalTextVisibility"); } }
        private bool imgVisibility;
        /// <summary>
        /// The image row height follows this flag: true gives 2.7 star, false gives 0 star, which
        /// collapses the row. GridRowLength's change is raised before ImgVisibility's.
        /// </summary>
        public bool ImgVisibility { get => imgVisibility; set { imgVisibility = value;GridRowLength = new GridLength(imgVisibility ? 2.7 : 0, GridUnitType.Star); OnPropertyChanged("ImgVisibility"); } }
        private GridLength gridRowLength;
        public GridLength GridRowLength { get => gridRowLength; set { gridRowLength = value; OnPropertyChanged("GridRowLength"); } }
        private bool benefitsBalStackVisibility;
        public bool BenefitsBalStackVisibility { get => benefitsBalStackVisibility; set { benefitsBalStackVisibility = value; OnPropertyChanged("BenefitsBalStackVisibility"); } }
        private string medicareCost;
        public string MedicareCost { get => medicareCost; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                medicareCost = value; OnPropertyChanged("MedicareCost"); } }
        private string medicadCost;
        public string MedicadCost { get => medicadCost; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                medicadCost = value; OnPropertyChanged("MedicadCost"); } }
        private string category;
        public string Category { get => category; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                category = value; OnPropertyChanged("Category"); } }
        private string retailer;
        public string Retailer { get => retailer; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                retailer = value; OnPropertyChanged("Retailer"); } }
        private string fitness;
        public string Fitness { get => fitness; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                fitness = value; OnPropertyChanged("Fitness"); } }
        private string onlinePrice;
        public string OnlinePrice { get => onlinePrice; set { 
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // Short values get cents appended. For example, "$5" (2 chars) becomes "$5.00" and
                // "$12" becomes "$12.00", while "$5.5" (4 chars) is kept as is.
                if (value.Length <= 3)
                {
                    onlinePrice = value + ".00";
                }
                else
                {
                    onlinePrice = value; 
                }
                OnPropertyChanged("OnlinePrice"); } }
        private bool prodFound;
        public bool ProdFound { get => prodFound; set { prodFound = value; OnPropertyChanged("ProdFound"); } }
        private string walletName;
        public string WalletName { get => walletName; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                walletName = value; OnPropertyChanged("WalletName"); } }
        private string walletBalance;
        public string WalletBalance { get => walletBalance; set {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                walletBalance = value; OnPropertyChanged("WalletBalance"); } }

        bool isScanner = false;
        /// <summary>
        /// The assignments go through the setters, so every reshaping and notification rule above
        /// applies during construction.
        /// </summary>
        public ProductVM(ProductModal response,bool isScanner)
        {
            this.isScanner = isScanner;
           
            // With a null response nothing is assigned: strings stay null, flags stay false and
            // colors keep their default values.
            if (response != null)
            {
                // Visibility depends only on whether mediaURL is present. The source is a fixed
                // base address plus mediaURL, so it is never empty.
                ImgVisibility = !string.IsNullOrEmpty(response.mediaURL);
                 ImgSource = "https://cdn.example/otc-container/Products_List_2021_Live1-1" + response.mediaURL;

                 ProdTitle = response.title;
                // "1" maps to "eligible" and anything else, null included, maps to "not". That
                // keeps the setter's two branches in step with ProdFound.
                ElegibleTitle = response.eligible == "1" ? "eligible" : "not";
                ProdFound = response.eligible == "1";
                // Substituting "N/A" for missing text means these three setters never reach their
                // empty-value early return.
                Category = string.IsNullOrEmpty(response.category) ? "N/A" : response.category;
                Fitness = string.IsNullOrEmpty(response.subCategory) ? "N/A" : response.subCategory;
                Retailer = string.IsNullOrEmpty(response.retailer) ? "N/A" :response.retailer;
                // The "$" prefix is added before the OnlinePrice setter applies its length rule,
                // so the prefix counts toward the 3-character limit.
                OnlinePrice = "$" + response.displayPrice?.ToString();

                Wallets = response.wallets;
                NationsID = response.nationsId.ToString();

            }

        }
        public virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing. Otherwise this instance
            // is passed as the sender.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;


    }
}
