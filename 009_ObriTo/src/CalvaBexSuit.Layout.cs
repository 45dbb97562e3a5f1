/*
 * Looks up the window's named elements, keeps each in a field and attaches the handlers that give
 * the window its behaviour. WPF calls OnInitialized once the markup has loaded. That override runs
 * the base step and then ConnectLayoutElements, which works through the screens group by group:
 * the window itself, the title bar and menus, login, the host list, instant access, remote-access
 * setup, preferences, feedback and four elements of the program's own control types. Every lookup
 * goes through FindLayoutElement. Many handlers are attached to more than one element, so a change
 * to such a handler reaches every element wired to it here.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObriTo
{
    #region ObriTo_Main_screen
    public partial class CalvaBexSuit : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// WPF calls this override when the window's initialization ends, after InitializeComponent
        /// has loaded the markup, so FindName can already resolve the named elements. An exception
        /// thrown by ConnectLayoutElements propagates out of this override.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Must run after base.OnInitialized. No element's handler is attached before this
            // point.
            ConnectLayoutElements();
        }

        /// <summary>
        /// FindName searches the window's name scope and returns null for an unknown name. The as
        /// cast also yields null when the element exists but has another type. In both cases the
        /// caller gets null and its next += throws NullReferenceException, so a mismatch surfaces
        /// at startup. The class constraint is required because as works only with reference types.
        /// </summary>
        private T FindLayoutElement<T>(string name) where T : class
        {
            return FindName(name) as T;
        }

        /// <summary>
        /// Binds every named element to its field and attaches all event handlers in one pass.
        /// The markup's InitializeComponent has already set these fields; this looks the same
        /// elements up by name, and no handler runs before it. Renaming or retyping an element in
        /// the markup means changing its string and type argument here as well. Handlers are attached with += and nothing detaches them, so
        /// calling this method a second time would attach each handler twice.
        /// </summary>
        private void ConnectLayoutElements()
        {
            // MainScreen is set to the window itself, so every handler in this block is attached
            // to this window and not to a child. The field must be set before the lines below
            // dereference it.
            MainScreen = this;
            // A left click raises both MouseLeftButtonDown and MouseDown on the window, so both of
            // these handlers run for the same click. MouseDown also runs for the other buttons.
            MainScreen.MouseLeftButtonDown += MainScreen_MouseLeftButtonDown;
            MainScreen.SizeChanged += MainScreen_SizeChanged;
            MainScreen.LocationChanged += MainScreen_LocationChanged;
            MainScreen.Loaded += MainScreen_Loaded;
            MainScreen.StateChanged += MainScreen_StateChanged;
            MainScreen.MouseDown += MainScreen_MouseDown;
            MainScreen.GotFocus += MainScreen_GotFocus;
            MainScreen.LostFocus += MainScreen_LostFocus;
            // Closing is raised first and can be cancelled through its event arguments. Closed is
            // raised only once the window has actually closed.
            MainScreen.Closed += MainScreen_Closed;
            MainScreen.Closing += MainScreen_Closing;
            MainScreen.Activated += MainScreen_Activated;
            // PreviewKeyDown tunnels from the window down to the focused element. This handler
            // therefore sees each key before the login, session and other text fields below do.
            // Marking the event handled here keeps the key from reaching their KeyDown handlers.
            MainScreen.PreviewKeyDown += MainScreen_PreviewKeyDown;

            // These HostContextMenu items and the ContextMenu items wired in the host-list block
            // use the same five click handlers. Each handler therefore serves two menus, and only
            // the sender argument tells them apart.
            HostContextMenuPersonalKey = FindLayoutElement<MenuItem>("HostContextMenuPersonalKey");
            HostContextMenuPersonalKey.Click += ContextMenuPersonalKey_Click;
            HostContextMenuRename = FindLayoutElement<MenuItem>("HostContextMenuRename");
            HostContextMenuRename.Click += ContextMenuRename_Click;
            HostContextMenuRemove = FindLayoutElement<MenuItem>("HostContextMenuRemove");
            HostContextMenuRemove.Click += ContextMenuRemove_Click;
            HostContextMenuRemoteReboot = FindLayoutElement<MenuItem>("HostContextMenuRemoteReboot");
            HostContextMenuRemoteReboot.Click += ContextMenuRemoteReboot_Click;
            // The plain and the safe reboot items both go to ContextMenuRemoteReboot_Click. Any
            // difference between them must come from the sender inside that handler; this happens
            // in both menus.
            HostContextMenuRemoteRebootSafe = FindLayoutElement<MenuItem>("HostContextMenuRemoteRebootSafe");
            HostContextMenuRemoteRebootSafe.Click += ContextMenuRemoteReboot_Click;

            // MainWindow is a Grid looked up by name, not the window. The window itself is held in
            // MainScreen.
            MainWindow = FindLayoutElement<Grid>("MainWindow");
            DockPanelGrid = FindLayoutElement<DockPanel>("DockPanelGrid");
            DockPanelGrid.MouseLeftButtonDown += DockPanelGrid_MouseLeftButtonDown;

            TitleBarLogo = FindLayoutElement<Image>("TitleBarLogo");
            TitleBarLogo.MouseEnter += Image_MouseEnter_3;
            TitleBarLogo.MouseLeave += Image_MouseLeave_3;
            TitleBarLogo.MouseDown += Image_MouseDown;

            menu2 = FindLayoutElement<Menu>("menu2");
            menu2.MouseEnter += menu2_MouseEnter;
            menu2.MouseLeave += menu2_MouseLeave;

            // Each of the three title-bar items gets a MenuItem with click, hover and focus
            // handlers, plus a separate Image field for its icon that receives no handlers here.
            toolStripMenuItem3 = FindLayoutElement<MenuItem>("toolStripMenuItem3");
            toolStripMenuItem3.Click += minimiseToolStripMenuItem_Click;
            toolStripMenuItem3.MouseEnter += toolStripMenuItem3_MouseEnter;
            toolStripMenuItem3.MouseLeave += toolStripMenuItem3_MouseLeave;
            toolStripMenuItem3.GotFocus += toolStripMenuItem3_GotFocus;
            toolStripMenuItem3.LostFocus += toolStripMenuItem3_LostFocus;
            MinimizeIcon = FindLayoutElement<Image>("MinimizeIcon");

            toolStripMenuItem4 = FindLayoutElement<MenuItem>("toolStripMenuItem4");
            toolStripMenuItem4.Click += maximizeToolStripMenuItem_Click;
            // toolStripMenuItem4 reuses the hover and focus handlers named for toolStripMenuItem3,
            // so editing those handlers changes both items. The two items differ only in their
            // Click handlers.
            toolStripMenuItem4.MouseEnter += toolStripMenuItem3_MouseEnter;
            toolStripMenuItem4.MouseLeave += toolStripMenuItem3_MouseLeave;
            toolStripMenuItem4.GotFocus += toolStripMenuItem3_GotFocus;
            toolStripMenuItem4.LostFocus += toolStripMenuItem3_LostFocus;
            MaximizeIcon = FindLayoutElement<Image>("MaximizeIcon");

            xToolStripMenuItem = FindLayoutElement<MenuItem>("xToolStripMenuItem");
            xToolStripMenuItem.Click += xToolStripMenuItem_Click;
            xToolStripMenuItem.MouseEnter += xToolStripMenuItem_MouseEnter;
            xToolStripMenuItem.MouseLeave += xToolStripMenuItem_MouseLeave;
            xToolStripMenuItem.GotFocus += xToolStripMenuItem_GotFocus;
            xToolStripMenuItem.LostFocus += xToolStripMenuItem_LostFocus;
            CloseIcon = FindLayoutElement<Image>("CloseIcon");

            menu1 = FindLayoutElement<Menu>("menu1");
            optionsToolStripMenuItem = FindLayoutElement<MenuItem>("optionsToolStripMenuItem");
            // Handler names here do not match element names: optionsToolStripMenuItem runs
            // settingsToolStripMenuItem_Click. When tracing a click, follow these lines rather
            // than the names.
            optionsToolStripMenuItem.Click += settingsToolStripMenuItem_Click;
            optionsToolStripMenuItem.MouseEnter += optionsToolStripMenuItem_MouseEnter;
            optionsToolStripMenuItem.MouseLeave += optionsToolStripMenuItem_MouseLeave;
            optionsToolStripMenuItem.GotFocus += optionsToolStripMenuItem_GotFocus;
            optionsToolStripMenuItem.LostFocus += optionsToolStripMenuItem_LostFocus;
            SettingsIcon = FindLayoutElement<Image>("SettingsIcon");

            // helpToolStripMenuItem gets hover and focus handlers but no Click handler in this
            // method. The Click handlers are on the three items that follow.
            helpToolStripMenuItem = FindLayoutElement<MenuItem>("helpToolStripMenuItem");
            helpToolStripMenuItem.MouseEnter += helpToolStripMenuItem_MouseEnter;
            helpToolStripMenuItem.MouseLeave += helpToolStripMenuItem_MouseLeave;
            helpToolStripMenuItem.GotFocus += helpToolStripMenuItem_GotFocus;
            helpToolStripMenuItem.LostFocus += helpToolStripMenuItem_LostFocus;
            HelpIcon = FindLayoutElement<Image>("HelpIcon");

            onlineHelp = FindLayoutElement<MenuItem>("onlineHelp");
            // onlineHelp runs aboutToolStripMenuItem_Click and sendFeedbackToolStripMenuItem runs
            // helpToolStripMenuItem_Click, crosswise to their names.
            onlineHelp.Click += aboutToolStripMenuItem_Click;
            sendFeedbackToolStripMenuItem = FindLayoutElement<MenuItem>("sendFeedbackToolStripMenuItem");
            sendFeedbackToolStripMenuItem.Click += helpToolStripMenuItem_Click;
            AboutCalvaBex = FindLayoutElement<MenuItem>("AboutCalvaBex");
            AboutCalvaBex.Click += AboutCalvaBex_Click;

            LogoutMenu = FindLayoutElement<Menu>("LogoutMenu");
            // LogoutMenu gets GotFocus but no LostFocus handler, unlike the title-bar items, so
            // nothing attached here reacts when it loses focus.
            LogoutMenu.GotFocus += LogoutMenu_GotFocus;
            LogoutMenu.MouseEnter += LogoutMenu_MouseEnter;
            LogoutMenu.MouseLeave += LogoutMenu_MouseLeave;
            LogoutArrow = FindLayoutElement<Image>("LogoutArrow");
            LogoutArrow.MouseEnter += LogoutArrow_MouseEnter;
            LogoutArrow.MouseLeave += LogoutArrow_MouseLeave;
            logoutStripMenuItem = FindLayoutElement<MenuItem>("logoutStripMenuItem");
            logoutStripMenuItem.Click += logoutToolStripMenuItem_Click;

            UsernameDisplayStack = FindLayoutElement<StackPanel>("UsernameDisplayStack");
            UserIcon = FindLayoutElement<Image>("UserIcon");
            UsernameForDisplayLabel = FindLayoutElement<TextBlock>("UsernameForDisplayLabel");
            UpperGrid = FindLayoutElement<Grid>("UpperGrid");

            LoginLabel = FindLayoutElement<Label>("LoginLabel");
            LoginLabel.MouseDown += LoginLabel_MouseDown;
            LoginLabel.MouseEnter += LoginLabel_MouseEnter;
            LoginLabel.MouseLeave += LoginLabel_MouseLeave;
            LoginLabelContent = FindLayoutElement<TextBlock>("LoginLabelContent");
            LoginAccountLabelSelect = FindLayoutElement<Label>("LoginAccountLabelSelect");
            LoginAccountLabelSelect.MouseEnter += LoginAccountLabelSelect_MouseEnter;
            LoginAccountLabelSelect.MouseLeave += LoginAccountLabelSelect_MouseLeave;
            LoggedInLabel = FindLayoutElement<Label>("LoggedInLabel");
            LoggedInLabel.MouseDown += LoggedInLabel_MouseDown;
            LoggedInListViewSelect = FindLayoutElement<StackPanel>("LoggedInListViewSelect");
            LoggedInListViewSelect.MouseDown += LoggedInListViewSelect_MouseDown;
            SelectedListName = FindLayoutElement<TextBlock>("SelectedListName");
            DropDownForHostList = FindLayoutElement<Image>("DropDownForHostList");
            DropDownForHostList.MouseEnter += Image_MouseEnter;
            DropDownForHostList.MouseLeave += Image_MouseLeave;

            // Each host-list filter item has its own Click handler, and none of these handlers is
            // shared with another element.
            AllComputerList = FindLayoutElement<MenuItem>("AllComputerList");
            AllComputerList.Click += AllComputerList_Click;
            OnlineComputerList = FindLayoutElement<MenuItem>("OnlineComputerList");
            OnlineComputerList.Click += OnlineComputerList_Click;
            InsessionComputerList = FindLayoutElement<MenuItem>("InsessionComputerList");
            InsessionComputerList.Click += InsessionComputerList_Click;
            OfflineComputerList = FindLayoutElement<MenuItem>("OfflineComputerList");
            OfflineComputerList.Click += OfflineComputerList_Click;

            BorderForSearch = FindLayoutElement<Border>("BorderForSearch");
            BorderForSearch.MouseRightButtonDown += BorderForSearch_MouseRightButtonDown;
            BorderForSearch.MouseLeftButtonDown += BorderForSearch_MouseLeftButtonDown;
            treeSearchBox = FindLayoutElement<TextBox>("treeSearchBox");
            // TextChanged runs for every change to the text, including text set from code, not
            // only for typing.
            treeSearchBox.TextChanged += treeSearchBox_TextChanged;
            treeSearchBox.MouseEnter += Search_MouseEnter;
            treeSearchBox.MouseLeave += Search_MouseLeave;
            treeSearchBox.MouseRightButtonDown += treeSearchBox_MouseRightButtonDown;
            Search = FindLayoutElement<Image>("Search");
            SearchCloseImage = FindLayoutElement<Image>("SearchCloseImage");
            SearchCloseImage.MouseDown += SearchCloseImage_MouseDown;
            // In this method CloseIcon_MouseEnter and CloseIcon_MouseLeave are attached only to
            // SearchCloseImage. The title-bar CloseIcon receives no handlers.
            SearchCloseImage.MouseEnter += CloseIcon_MouseEnter;
            SearchCloseImage.MouseLeave += CloseIcon_MouseLeave;
            RefreshIcon = FindLayoutElement<Image>("RefreshIcon");
            RefreshIcon.MouseEnter += RefreshIcon_MouseEnter;
            RefreshIcon.MouseLeave += RefreshIcon_MouseLeave;
            RefreshIcon.MouseDown += RefreshIcon_MouseDown;
            LoggedInLabelSelect = FindLayoutElement<Label>("LoggedInLabelSelect");

            InstantLabel = FindLayoutElement<Label>("InstantLabel");
            InstantLabel.MouseDown += InstantLabel_MouseDown;
            InstantLabel.MouseEnter += InstantLabel_MouseEnter;
            InstantLabel.MouseLeave += InstantLabel_MouseLeave;
            InstantLabelContent = FindLayoutElement<TextBlock>("InstantLabelContent");
            // MouseEnter and MouseLeave are direct events, raised only on the element the pointer
            // enters or leaves. The handlers on InstantLabel therefore do not run for
            // InstantLabelContent, and the reverse also holds. The same applies to
            // AccessInstantlabel and its content.
            InstantLabelContent.MouseEnter += InstantLabelContent_MouseEnter;
            InstantLabelContent.MouseLeave += InstantLabelContent_MouseLeave;
            ProvideInstantAccessLabelSelect = FindLayoutElement<Label>("ProvideInstantAccessLabelSelect");
            AccessInstantlabel = FindLayoutElement<Label>("AccessInstantlabel");
            AccessInstantlabel.MouseDown += AccessInstantlabel_MouseDown;
            AccessInstantlabel.MouseEnter += AccessInstantlabel_MouseEnter;
            AccessInstantlabel.MouseLeave += AccessInstantlabel_MouseLeave;
            AccessInstantLabelContent = FindLayoutElement<TextBlock>("AccessInstantLabelContent");
            AccessInstantLabelContent.MouseEnter += AccessInstantLabelContent_MouseEnter;
            AccessInstantLabelContent.MouseLeave += AccessInstantLabelContent_MouseLeave;
            AccessRemoteComputerLabelSelect = FindLayoutElement<Label>("AccessRemoteComputerLabelSelect");

            SessionPanel = FindLayoutElement<Canvas>("SessionPanel");
            RandomAccesText = FindLayoutElement<TextBlock>("RandomAccesText");
            InfoText = FindLayoutElement<TextBlock>("InfoText");
            Help1 = FindLayoutElement<Button>("Help1");
            // A handler named for a mouse event is attached to Click here, so Help1_MouseDown must
            // accept RoutedEventArgs or a base type of it.
            Help1.Click += Help1_MouseDown;
            StatusGrid = FindLayoutElement<Grid>("StatusGrid");
            StatusMessageImage = FindLayoutElement<Image>("StatusMessageImage");
            StatusMessageText = FindLayoutElement<TextBlock>("StatusMessageText");

            LoginGrid = FindLayoutElement<Grid>("LoginGrid");
            label4 = FindLayoutElement<TextBlock>("label4");
            username = FindLayoutElement<TextBox>("username");
            // username's PreviewKeyDown runs after the window's PreviewKeyDown handler, because
            // the preview event tunnels from the window down to this box.
            username.TextChanged += username_TextChanged;
            username.PreviewKeyDown += username_PreviewKeyDown;
            username.GotFocus += username_GotFocus;
            username.LostFocus += username_LostFocus;
            username.MouseLeftButtonDown += username_MouseLeftButtonDown;
            LoginArrowBorder = FindLayoutElement<Border>("LoginArrowBorder");
            // Clicks on LoginArrowBorder go to Image_MouseLeftButtonDown, a handler named for an
            // image but attached here to a Border.
            LoginArrowBorder.MouseLeftButtonDown += Image_MouseLeftButtonDown;
            LoginArrowBorder.MouseEnter += Border_MouseEnter;
            LoginArrowBorder.MouseLeave += Border_MouseLeave;
            password = FindLayoutElement<PasswordBox>("password");
            // password uses the bubbling KeyDown event, so the window's PreviewKeyDown has already
            // seen each key. A key that was marked handled earlier never reaches this handler.
            password.KeyDown += password_KeyDown;
            // PasswordBox has no TextChanged event, so PasswordChanged is the only hook here for
            // edits to the password.
            password.PasswordChanged += password_PasswordChanged;
            Remember_CheckBox = FindLayoutElement<CheckBox>("Remember_CheckBox");
            // Checked and Unchecked fire whenever IsChecked changes, including when code sets it.
            // A value set in the markup before these lines run reaches neither handler.
            Remember_CheckBox.Checked += Rememberme_Checked;
            Remember_CheckBox.Unchecked += Rememberme_Unchecked;
            // Remember_CheckBox borrows the removeWPCheck hover handlers. Every preferences check
            // box also uses them except ConnectViaRDP.
            Remember_CheckBox.MouseEnter += removeWPCheck_MouseEnter;
            Remember_CheckBox.MouseLeave += removeWPCheck_MouseLeave;
            ForgotPasswordButton = FindLayoutElement<Button>("ForgotPasswordButton");
            ForgotPasswordButton.Click += ForgotPasswordButton_Click;
            LoginErrorText = FindLayoutElement<TextBlock>("LoginErrorText");
            OldUserLoginText = FindLayoutElement<TextBlock>("OldUserLoginText");
            LoginButton = FindLayoutElement<Button>("LoginButton");
            LoginButton.Click += LoginButton_Click;
            LoginButton.MouseEnter += LoginButton_MouseEnter;
            LoginButton.MouseLeave += LoginButton_MouseLeave;
            OldUserLoginTextBtn = FindLayoutElement<Button>("OldUserLoginTextBtn");
            OldUserLoginTextBtn.Click += OldUserLoginTextBtn_Click;
            OldUserLoginSignUpTextBtn = FindLayoutElement<Button>("OldUserLoginSignUpTextBtn");
            // OldUserLoginSignUpTextBtn shares SignUpButton_Click with SignUpButton.
            // OldUserSignUpTextBtn in the remote-access setup group uses SignUpForNewAccount_Click
            // instead.
            OldUserLoginSignUpTextBtn.Click += SignUpButton_Click;

            LoggedInGrid = FindLayoutElement<Grid>("LoggedInGrid");
            HostListView = FindLayoutElement<ListView>("HostListView");
            // ContextMenuOpening is raised before the menu appears. Its handler can adjust the
            // items first, and setting Handled keeps the menu closed.
            HostListView.ContextMenuOpening += SearchOnlineHostListView_ContextMenuOpening;
            ContextMenuPersonalKey = FindLayoutElement<MenuItem>("ContextMenuPersonalKey");
            ContextMenuPersonalKey.Click += ContextMenuPersonalKey_Click;
            ContextMenuRename = FindLayoutElement<MenuItem>("ContextMenuRename");
            ContextMenuRename.Click += ContextMenuRename_Click;
            ContextMenuRemove = FindLayoutElement<MenuItem>("ContextMenuRemove");
            ContextMenuRemove.Click += ContextMenuRemove_Click;
            ContextMenuRemoteReboot = FindLayoutElement<MenuItem>("ContextMenuRemoteReboot");
            ContextMenuRemoteReboot.Click += ContextMenuRemoteReboot_Click;
            ContextMenuRemoteRebootSafe = FindLayoutElement<MenuItem>("ContextMenuRemoteRebootSafe");
            ContextMenuRemoteRebootSafe.Click += ContextMenuRemoteReboot_Click;
            EmptyList = FindLayoutElement<Label>("EmptyList");
            SetupUAccessForNoHost = FindLayoutElement<Image>("SetupUAccessForNoHost");
            PasswordChangedGrid = FindLayoutElement<Grid>("PasswordChangedGrid");

            ProvideInstantAccessGrid = FindLayoutElement<Grid>("ProvideInstantAccessGrid");
            ProvideInstantTitle = FindLayoutElement<TextBlock>("ProvideInstantTitle");
            ProvideInstantDisplayMessage = FindLayoutElement<TextBlock>("ProvideInstantDisplayMessage");
            InstantAccessIDStack = FindLayoutElement<StackPanel>("InstantAccessIDStack");
            sessionIDBox = FindLayoutElement<TextBox>("sessionIDBox");
            InstantKeyStack = FindLayoutElement<StackPanel>("InstantKeyStack");
            sessionHostKeyBox = FindLayoutElement<TextBox>("sessionHostKeyBox");
            EndSessionBtn = FindLayoutElement<Button>("EndSessionBtn");
            EndSessionBtn.Click += EndSessionBtn_Click;
            // IsVisibleChanged fires when the button's effective visibility changes. That includes
            // an ancestor grid being shown or hidden, not only changes to the button's own
            // Visibility.
            EndSessionBtn.IsVisibleChanged += EndSessionBtn_IsVisibleChanged;
            EndSessionBtn.MouseEnter += EndSessionBtn_MouseEnter;
            EndSessionBtn.MouseLeave += EndSessionBtn_MouseLeave;
            RefreshInstantAccessBtn = FindLayoutElement<Button>("RefreshInstantAccessBtn");
            // RefreshInstantAccessBtn runs instantAccessButton_Click, whose name does not match
            // the button's.
            RefreshInstantAccessBtn.Click += instantAccessButton_Click;
            RefreshInstantAccessBtn.IsVisibleChanged += RefreshInstantAccessBtn_IsVisibleChanged;
            RefreshInstantAccessBtn.MouseEnter += RefreshInstantAccessBtn_MouseEnter;
            RefreshInstantAccessBtn.MouseLeave += RefreshInstantAccessBtn_MouseLeave;
            GenrateSessionId = FindLayoutElement<Image>("GenrateSessionId");

            AccessRemoteComputerGrid = FindLayoutElement<Grid>("AccessRemoteComputerGrid");
            RandomAccesText_Copy = FindLayoutElement<TextBlock>("RandomAccesText_Copy");
            InfoInstantConnectText = FindLayoutElement<TextBlock>("InfoInstantConnectText");
            SessionIdBox = FindLayoutElement<TextBox>("SessionIdBox");
            // SessionIdBox_KeyDown is attached to PreviewKeyDown, so despite its name it runs in
            // the tunnelling phase, before the box handles the key. PreviewMouseDown likewise runs
            // before the box reacts to the click.
            SessionIdBox.TextChanged += SessionIdBox_TextChanged;
            SessionIdBox.GotFocus += SessionIdBox_GotFocus;
            SessionIdBox.PreviewKeyDown += SessionIdBox_KeyDown;
            SessionIdBox.PreviewMouseDown += SessionIdBox_PreviewMouseDown;
            HostKeyForInstant = FindLayoutElement<PasswordBox>("HostKeyForInstant");
            HostKeyForInstant.GotFocus += HostKeyForInstant_GotFocus;
            // Keys in HostKeyForInstant go to SessionBtn_KeyDown, a handler named for the button.
            HostKeyForInstant.KeyDown += SessionBtn_KeyDown;
            ViewerUnableToConnect = FindLayoutElement<TextBlock>("ViewerUnableToConnect");
            RadioRemoteControl = FindLayoutElement<RadioButton>("RadioRemoteControl");
            RadioRemoteControl.MouseEnter += RadioRemoteControl_MouseEnter;
            RadioRemoteControl.MouseLeave += RadioRemoteControl_MouseLeave;
            RadioFileTransfer = FindLayoutElement<RadioButton>("RadioFileTransfer");
            // RadioFileTransfer shares the RadioRemoteControl hover handlers.
            RadioFileTransfer.MouseEnter += RadioRemoteControl_MouseEnter;
            RadioFileTransfer.MouseLeave += RadioRemoteControl_MouseLeave;
            ErrorText = FindLayoutElement<TextBlock>("ErrorText");
            SessionBtn = FindLayoutElement<Button>("SessionBtn");
            // SessionBtn runs instantConnect_Click, and CancelInstantSessionBtn below uses the
            // handler with the _Click_1 suffix.
            SessionBtn.Click += instantConnect_Click;
            SessionBtn.MouseEnter += SessionBtn_MouseEnter;
            SessionBtn.MouseLeave += SessionBtn_MouseLeave;
            StartConnectStack = FindLayoutElement<StackPanel>("StartConnectStack");
            ProgessRing = FindLayoutElement<Image>("ProgessRing");
            ConnectingMsg = FindLayoutElement<Label>("ConnectingMsg");
            CancelInstantSessionBtn = FindLayoutElement<Button>("CancelInstantSessionBtn");
            CancelInstantSessionBtn.Click += CancelInstantSessionBtn_Click_1;
            CancelInstantSessionBtn.MouseEnter += CancelInstantSessionBtn_MouseEnter;
            CancelInstantSessionBtn.MouseLeave += CancelInstantSessionBtn_MouseLeave;

            ConfigureRemoteAccess = FindLayoutElement<Grid>("ConfigureRemoteAccess");
            BackFromConfigure = FindLayoutElement<Image>("BackFromConfigure");
            BackFromConfigure.MouseEnter += Image_MouseEnter_1;
            BackFromConfigure.MouseLeave += Image_MouseLeave_1;
            // Three numbered image-hover pairs are in use, and each is attached to one element in
            // this method. Image_MouseEnter goes to DropDownForHostList, Image_MouseEnter_1 to
            // BackFromConfigure and Image_MouseEnter_3 to TitleBarLogo.
            BackFromConfigure.MouseDown += BackFromConfigure_MouseDown;
            HostNameDisplayText = FindLayoutElement<TextBlock>("HostNameDisplayText");
            hostHostDesc = FindLayoutElement<TextBox>("hostHostDesc");
            hostHostDesc.GotFocus += hostHostDesc_GotFocus;
            hostHostDesc.LostFocus += hostHostDesc_LostFocus;
            HostKeyDisplayText = FindLayoutElement<TextBlock>("HostKeyDisplayText");
            hostHostKey = FindLayoutElement<PasswordBox>("hostHostKey");
            hostHostKey.GotFocus += hostHostKey_GotFocus;
            hostHostKey.LostFocus += hostHostKey_LostFocus;
            KeyDescription = FindLayoutElement<TextBlock>("KeyDescription");
            ConfirmKeyDisplayText = FindLayoutElement<TextBlock>("ConfirmKeyDisplayText");
            hostHostKeyConfirm = FindLayoutElement<PasswordBox>("hostHostKeyConfirm");
            hostHostKeyConfirm.GotFocus += hostHostKeyConfirm_GotFocus;
            hostHostKeyConfirm.LostFocus += hostHostKeyConfirm_LostFocus;
            // KeyUp runs after the key is released, when the box already holds the edited
            // password. KeyDown would run before the edit is applied.
            hostHostKeyConfirm.KeyUp += hostHostKeyConfirm_KeyUp;
            enableRemoteAccess = FindLayoutElement<Button>("enableRemoteAccess");
            enableRemoteAccess.Click += enableRemoteAccess_Click;
            enableRemoteAccess.MouseEnter += enableRemoteAccess_MouseEnter;
            enableRemoteAccess.MouseLeave += enableRemoteAccess_MouseLeave;
            HelpForKey = FindLayoutElement<Image>("HelpForKey");
            HelpForKey.MouseDown += HelpForKey_MouseDown;
            CRAErrorText2 = FindLayoutElement<TextBlock>("CRAErrorText2");
            OldUserText = FindLayoutElement<TextBox>("OldUserText");
            OldUserTextBtn = FindLayoutElement<Button>("OldUserTextBtn");
            OldUserTextBtn.Click += OldUserTextBtn_Click;
            OldUserTextBtn.MouseEnter += OldUserTextBtn_MouseEnter;
            OldUserTextBtn.MouseLeave += OldUserTextBtn_MouseLeave;
            OldUserSignUpTextBtn = FindLayoutElement<Button>("OldUserSignUpTextBtn");
            // OldUserSignUpTextBtn runs SignUpForNewAccount_Click, not the SignUpButton_Click used
            // by the two other sign-up buttons.
            OldUserSignUpTextBtn.Click += SignUpForNewAccount_Click;
            OldUserSignUpTextBtn.MouseEnter += OldUserSignUpTextBtn_MouseEnter;
            OldUserSignUpTextBtn.MouseLeave += OldUserSignUpTextBtn_MouseLeave;
            ErrorCanvas = FindLayoutElement<Canvas>("ErrorCanvas");
            CRAErrorText = FindLayoutElement<TextBlock>("CRAErrorText");
            UpgradeAccountBtn = FindLayoutElement<Button>("UpgradeAccountBtn");
            UpgradeAccountBtn.Click += UpgradeAccountBtn_Click;
            UpgradeAccountBtn.MouseEnter += UpgradeAccountBtn_MouseEnter;
            UpgradeAccountBtn.MouseLeave += UpgradeAccountBtn_MouseLeave;

            PreferenceGrid = FindLayoutElement<Grid>("PreferenceGrid");
            BackFromPreference = FindLayoutElement<Image>("BackFromPreference");
            BackFromPreference.MouseEnter += BackFromPreference_MouseEnter;
            BackFromPreference.MouseLeave += BackFromPreference_MouseLeave;
            BackFromPreference.MouseDown += BackFromPreference_MouseDown;
            // Each preferences check box pairs a Checked and an Unchecked handler. No
            // Indeterminate handler is attached, so a box whose IsChecked becomes null runs
            // neither.
            removeWPCheck = FindLayoutElement<CheckBox>("removeWPCheck");
            removeWPCheck.Checked += removeWPCheck_Checked;
            removeWPCheck.Unchecked += removeWPCheck_Unchecked;
            removeWPCheck.MouseEnter += removeWPCheck_MouseEnter;
            removeWPCheck.MouseLeave += removeWPCheck_MouseLeave;
            aeroCheck = FindLayoutElement<CheckBox>("aeroCheck");
            aeroCheck.Checked += aeroCheck_Checked;
            aeroCheck.Unchecked += aeroCheck_Unchecked;
            aeroCheck.MouseEnter += removeWPCheck_MouseEnter;
            aeroCheck.MouseLeave += removeWPCheck_MouseLeave;
            checkBoxFont = FindLayoutElement<CheckBox>("checkBoxFont");
            checkBoxFont.Checked += checkBoxFont_Checked;
            checkBoxFont.Unchecked += checkBoxFont_Unchecked;
            checkBoxFont.MouseEnter += removeWPCheck_MouseEnter;
            checkBoxFont.MouseLeave += removeWPCheck_MouseLeave;
            enableAutoUpdate = FindLayoutElement<CheckBox>("enableAutoUpdate");
            enableAutoUpdate.Checked += enableAutoUpdate_Checked;
            enableAutoUpdate.Unchecked += enableAutoUpdate_Unchecked;
            enableAutoUpdate.MouseEnter += removeWPCheck_MouseEnter;
            enableAutoUpdate.MouseLeave += removeWPCheck_MouseLeave;
            Hibernate = FindLayoutElement<CheckBox>("Hibernate");
            Hibernate.Checked += Hibernate_Checked;
            Hibernate.Unchecked += Hibernate_Unchecked;
            Hibernate.MouseEnter += removeWPCheck_MouseEnter;
            Hibernate.MouseLeave += removeWPCheck_MouseLeave;
            LockOnSessionEnd = FindLayoutElement<CheckBox>("LockOnSessionEnd");
            LockOnSessionEnd.Checked += LockOnSessionEnd_Checked;
            LockOnSessionEnd.Unchecked += LockOnSessionEnd_Unchecked;
            LockOnSessionEnd.MouseEnter += removeWPCheck_MouseEnter;
            LockOnSessionEnd.MouseLeave += removeWPCheck_MouseLeave;
            WakeOnLan = FindLayoutElement<CheckBox>("WakeOnLan");
            WakeOnLan.Checked += WakeOnLan_Checked;
            WakeOnLan.Unchecked += WakeOnLan_Unchecked;
            WakeOnLan.MouseEnter += removeWPCheck_MouseEnter;
            WakeOnLan.MouseLeave += removeWPCheck_MouseLeave;
            // The ConfigureForWOL hover handlers are also attached to InstallDisplayDriver further
            // down.
            ConfigureForWOL = FindLayoutElement<Button>("ConfigureForWOL");
            ConfigureForWOL.MouseEnter += ConfigureForWOL_MouseEnter;
            ConfigureForWOL.MouseLeave += ConfigureForWOL_MouseLeave;
            ConfigureForWOL.Click += ConfigureForWOL_Click;
            QualityComboBox = FindLayoutElement<ComboBox>("QualityComboBox");
            // SelectionChanged also fires when code changes the selection, not only when the user
            // picks an item.
            QualityComboBox.SelectionChanged += QualityComboBox_SelectionChanged;
            QualityComboBox.MouseEnter += QualityComboBox_MouseEnter;
            QualityComboBox.MouseLeave += QualityComboBox_MouseLeave;
            inactivityTextBox = FindLayoutElement<TextBox>("inactivityTextBox");
            // This TextChanged handler still runs for pasted text or text set from code.
            // PreviewTextInput below does not see either of those.
            inactivityTextBox.TextChanged += inactivityTextBox_TextChanged;
            // PreviewTextInput is raised before typed characters are inserted, so marking it
            // handled stops those characters from reaching the text.
            inactivityTextBox.PreviewTextInput += NumericOnly;
            ShowNotifications = FindLayoutElement<CheckBox>("ShowNotifications");
            ShowNotifications.Checked += ShowNotifications_Checked;
            ShowNotifications.Unchecked += ShowNotifications_Unchecked;
            ShowNotifications.MouseEnter += removeWPCheck_MouseEnter;
            ShowNotifications.MouseLeave += removeWPCheck_MouseLeave;
            KeyCombination = FindLayoutElement<CheckBox>("KeyCombination");
            KeyCombination.Checked += KeyCombination_Checked;
            KeyCombination.Unchecked += KeyCombination_Unchecked;
            KeyCombination.MouseEnter += removeWPCheck_MouseEnter;
            KeyCombination.MouseLeave += removeWPCheck_MouseLeave;
            enableLanCombo = FindLayoutElement<CheckBox>("enableLanCombo");
            enableLanCombo.Checked += enableLanCombo_Checked;
            enableLanCombo.Unchecked += enableLanCombo_Unchecked;
            enableLanCombo.MouseEnter += removeWPCheck_MouseEnter;
            enableLanCombo.MouseLeave += removeWPCheck_MouseLeave;
            SetCursor = FindLayoutElement<CheckBox>("SetCursor");
            SetCursor.Checked += SetCursor_Checked;
            SetCursor.Unchecked += SetCursor_Unchecked;
            SetCursor.MouseEnter += removeWPCheck_MouseEnter;
            SetCursor.MouseLeave += removeWPCheck_MouseLeave;
            RemberHostKey = FindLayoutElement<CheckBox>("RemberHostKey");
            RemberHostKey.Checked += RemberHostKey_Checked;
            RemberHostKey.Unchecked += RemberHostKey_Unchecked;
            RemberHostKey.MouseEnter += removeWPCheck_MouseEnter;
            RemberHostKey.MouseLeave += removeWPCheck_MouseLeave;
            HWAcclr = FindLayoutElement<CheckBox>("HWAcclr");
            HWAcclr.Checked += HWAcclr_Checked;
            HWAcclr.Unchecked += HWAcclr_Unchecked;
            HWAcclr.MouseEnter += removeWPCheck_MouseEnter;
            HWAcclr.MouseLeave += removeWPCheck_MouseLeave;
            ConnectViaRDP = FindLayoutElement<CheckBox>("ConnectViaRDP");
            ConnectViaRDP.Checked += ConnectViaRDP_Checked;
            ConnectViaRDP.Unchecked += ConnectViaRDP_Unchecked;
            // ConnectViaRDP is the only preferences check box with its own hover handlers instead
            // of the shared removeWPCheck pair.
            ConnectViaRDP.MouseEnter += ConnectViaRDP_MouseEnter;
            ConnectViaRDP.MouseLeave += ConnectViaRDP_MouseLeave;
            DriverLabel = FindLayoutElement<Label>("DriverLabel");
            InstallDisplayDriver = FindLayoutElement<Button>("InstallDisplayDriver");
            InstallDisplayDriver.MouseEnter += ConfigureForWOL_MouseEnter;
            InstallDisplayDriver.MouseLeave += ConfigureForWOL_MouseLeave;
            InstallDisplayDriver.Click += InstallDisplayDriver_click;

            FeedbackGrid = FindLayoutElement<Grid>("FeedbackGrid");
            FeedbackLabel = FindLayoutElement<TextBlock>("FeedbackLabel");
            fbUsername1 = FindLayoutElement<TextBlock>("fbUsername1");
            fbUsername = FindLayoutElement<TextBox>("fbUsername");
            fbUsername.TextChanged += fbUsername_TextChanged;
            fbUsername.GotFocus += fbUsername_GotFocus;
            fbUsername.LostFocus += fbUsername_LostFocus;
            fbContactNo1 = FindLayoutElement<TextBlock>("fbContactNo1");
            fbContactNo = FindLayoutElement<TextBox>("fbContactNo");
            fbContactNo.GotFocus += fbContactNo_GotFocus;
            fbContactNo.LostFocus += fbContactNo_LostFocus;
            fbMsg1 = FindLayoutElement<TextBlock>("fbMsg1");
            fbMsg = FindLayoutElement<TextBox>("fbMsg");
            // fbMsg shares fbUsername_TextChanged with fbUsername. fbContactNo gets no TextChanged
            // handler.
            fbMsg.TextChanged += fbUsername_TextChanged;
            fbMsg.GotFocus += fbMsg_GotFocus;
            fbMsg.LostFocus += fbMsg_LostFocus;
            ErrorLabel = FindLayoutElement<TextBlock>("ErrorLabel");
            fbSend = FindLayoutElement<Button>("fbSend");
            fbSend.Click += fbSend_Click;
            fbSend.MouseEnter += fbSend_MouseEnter;
            fbSend.MouseLeave += fbSend_MouseLeave;
            fbClose = FindLayoutElement<Button>("fbClose");
            fbClose.Click += fbClose_Click_1;
            fbClose.MouseEnter += fbClose_MouseEnter;
            fbClose.MouseLeave += fbClose_MouseLeave;

            Trustedwindow_Grid = FindLayoutElement<Grid>("Trustedwindow_Grid");
            TrustedCloseButton = FindLayoutElement<Button>("TrustedCloseButton");
            TrustedCloseButton.Click += TrustedClose_Click;
            Trusted_Label = FindLayoutElement<Label>("Trusted_Label");
            KnowMorwTrusted = FindLayoutElement<Button>("KnowMorwTrusted");
            KnowMorwTrusted.Click += KnowMore_Click;

            SignUpNowGrid = FindLayoutElement<Grid>("SignUpNowGrid");
            SignUpButton = FindLayoutElement<Button>("SignUpButton");
            SignUpButton.Click += SignUpButton_Click;
            ConfigureNowGrid = FindLayoutElement<Grid>("ConfigureNowGrid");
            SetupUAccess = FindLayoutElement<Button>("SetupUAccess");
            // SetupUAccess runs ConfigureUnAttendedAccess_Click, whose name does not match the
            // button's.
            SetupUAccess.Click += ConfigureUnAttendedAccess_Click;
            SetupUAccess.MouseEnter += SetupUAccess_MouseEnter;
            SetupUAccess.MouseLeave += SetupUAccess_MouseLeave;

            SessionIDIntellisense = FindLayoutElement<ListBox>("SessionIDIntellisense");
            SessionIDIntellisense.SelectionChanged += SessionIDIntellisense_SelectionChanged;
            SessionIDIntellisense.MouseEnter += SessionIDIntellisense_MouseEnter;
            SessionIDIntellisense.MouseLeave += SessionIDIntellisense_MouseLeave;
            // PreviewMouseLeftButtonDown tunnels, so for a click on an item this handler runs
            // before the list selects it and raises SelectionChanged. The same order holds for
            // UsernameIntellisense.
            SessionIDIntellisense.PreviewMouseLeftButtonDown += SessionIDIntellisense_MouseLeftButtonDown;
            UsernameIntellisense = FindLayoutElement<ListBox>("UsernameIntellisense");
            UsernameIntellisense.SelectionChanged += UsernameIntellisense_SelectionChanged;
            UsernameIntellisense.MouseEnter += UsernameIntellisense_MouseEnter;
            UsernameIntellisense.MouseLeave += UsernameIntellisense_MouseLeave;
            UsernameIntellisense.PreviewMouseLeftButtonDown += UsernameIntellisense_PreviewMouseLeftButtonDown;

            ComputerRemovedMessage = FindLayoutElement<TextBlock>("ComputerRemovedMessage");
            InternetIssueMessage = FindLayoutElement<TextBlock>("InternetIssueMessage");
            // These four elements use the program's own control types, and each field shares its
            // name with its type. The this. prefix marks the field as the assignment target, and
            // the cast checks the element's actual type.
            this.RPCMessageBox = FindLayoutElement<RPCMessageBox>("RPCMessageBox");
            this.PersonalKey = FindLayoutElement<PersonalKey>("PersonalKey");
            this.PromptForHostKey = FindLayoutElement<PromptForHostKey>("PromptForHostKey");
            this.WakeOnLAN = FindLayoutElement<WakeOnLAN>("WakeOnLAN");
        }
    }
    #endregion
}
