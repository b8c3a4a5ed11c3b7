/*
 * Backs the settings dialog. On opening it copies the stored settings into editable properties and
 * checks the server connection. The demo switch swaps the server fields for the demo address and
 * port. Save validates the entries, writes them back to Settings and closes with "save" set to
 * true, while the close command stores nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Prepare_v2.Interfaces;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prepare_v2.ViewModels
{
    public class SettingsDialogViewModel : BindableBase, IDialogAware
    {
        IService _service;
        IPageDialogService _pageDialogService;
        string _status;
        Color _statusColor;
        string _kdsCodeEntry;
        bool _demoSwitch;
        bool _showServerSettings;
        string _serverIPEntry;
        string _serverPortEntry;
        bool _deliveryIsOwned;
        bool _darkModeIsOwned;
        /// <summary>
        /// Stored in Settings.ShowItems as its int value.
        /// </summary>
        PickerItems _selectedPickerItem;
        string _refreshEntry;
        bool _isBusy;
        private DelegateCommand _switchDemoToggled;
        private DelegateCommand _closeCommand;
        private DelegateCommand _saveCommand;

        public event Action<IDialogParameters> RequestClose;

        public DelegateCommand SwitchDemoToggled => _switchDemoToggled ?? (_switchDemoToggled = new DelegateCommand(DemoToggled));
        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogParameters())));
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save));

        public string Status { get => _status; set => SetProperty(ref _status, value); }
        public Color StatusColor { get => _statusColor; set => SetProperty(ref _statusColor, value); }
        public string KDSCodeEntry { get => _kdsCodeEntry; set => SetProperty(ref _kdsCodeEntry, value); }
        public bool DemoSwitch { get => _demoSwitch; set => SetProperty(ref _demoSwitch, value); }
        public bool ShowServerSettings { get => _showServerSettings; set => SetProperty(ref _showServerSettings, value); }
        public string ServerIPEntry { get => _serverIPEntry; set => SetProperty(ref _serverIPEntry, value); }
        public string ServerPortEntry { get => _serverPortEntry; set => SetProperty(ref _serverPortEntry, value); }
        public bool DeliveryIsOwned { get => _deliveryIsOwned; set => SetProperty(ref _deliveryIsOwned, value); }
        public bool DarkModeIsOwned { get => _darkModeIsOwned; set => SetProperty(ref _darkModeIsOwned, value); }
        public List<PickerItems> VisibleItemChoices { get; } = new List<PickerItems> { PickerItems.Both, PickerItems.Shift, PickerItems.Table };
        public PickerItems SelectedPickerItem { get => _selectedPickerItem; set => SetProperty(ref _selectedPickerItem, value); }
        public string RefreshEntry { get => _refreshEntry; set => SetProperty(ref _refreshEntry, value); }
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        public SettingsDialogViewModel(IService service, IPageDialogService pageDialogService)
        {
            _service = service;
            _pageDialogService = pageDialogService;
        }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed() { }

        public async void OnDialogOpened(IDialogParameters parameters)
        {
            KDSCodeEntry = Helpers.Settings.KdsCode;
            ServerIPEntry = Helpers.Settings.ServerAddress;
            ServerPortEntry = Helpers.Settings.ServerPort;
            // Demo counts as on only when both the stored address and the stored port equal the
            // demo values; the server fields are then hidden.
            DemoSwitch = ServerIPEntry == App.DemoUrl && ServerPortEntry == App.DemoPort;
            ShowServerSettings = !DemoSwitch;
            // bool.Parse reads the "True" or "False" text that Save writes; an unsaved setting
            // reads as the text of false.
            DeliveryIsOwned = bool.Parse(Helpers.Settings.DeliveryDone);
            DarkModeIsOwned = bool.Parse(Helpers.Settings.DarkMode);
            SelectedPickerItem = (PickerItems)Helpers.Settings.ShowItems;
            RefreshEntry = Helpers.Settings.RefreshSeconds;

            // IsBusy brackets the check so the view can show progress. The check uses the settings
            // as stored, not the entries being edited, so a new address is not tested before
            // saving.
            IsBusy = true;
            // OnDialogOpened is async void, so the dialog opens without waiting, and Status and
            // StatusColor fill in when the check finishes.
            var connected = await _service.ConnectionExist(CancellationToken.None);
            Status = connected ? "Connected" : "Not connected";
            StatusColor = connected ? Color.Green : Color.Red;
            IsBusy = false;
        }

        /// <summary>
        /// Demo points the app at the demo server and hides its address.
        /// </summary>
        void DemoToggled()
        {
            // Turning demo off only shows the fields again; they keep the demo values until the
            // user edits them.
            ShowServerSettings = !DemoSwitch;
            if (DemoSwitch)
            {
                ServerIPEntry = App.DemoUrl;
                ServerPortEntry = App.DemoPort;
            }
        }

        async void Save()
        {
            // A port of "8080" with a refresh of "30" passes. A refresh of "0", "-5" or "1.5", a
            // non-numeric port, or a blank code stops the save. The server address is not checked.
            if (string.IsNullOrWhiteSpace(KDSCodeEntry) || !int.TryParse(ServerPortEntry, out _) || !int.TryParse(RefreshEntry, out int refresh) || refresh <= 0)
            {
                await _pageDialogService.DisplayAlertAsync("Prepare", "Enter a KDS code, a numeric server port and the refresh seconds as a whole number.", "OK");
                return;
            }
            // Nothing is written until every check passes, so a rejected save leaves the stored
            // settings unchanged.
            Helpers.Settings.KdsCode = KDSCodeEntry;
            Helpers.Settings.ServerAddress = ServerIPEntry;
            Helpers.Settings.ServerPort = ServerPortEntry;
            Helpers.Settings.DeliveryDone = DeliveryIsOwned.ToString();
            Helpers.Settings.DarkMode = DarkModeIsOwned.ToString();
            Helpers.Settings.ShowItems = (int)SelectedPickerItem;
            Helpers.Settings.RefreshSeconds = RefreshEntry;
            // The "save" parameter tells the opener that settings changed; Close sends no
            // parameters.
            RequestClose?.Invoke(new DialogParameters { { "save", true } });
        }
    }
}
