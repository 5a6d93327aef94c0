/*
 * Declares int-backed enums that give names to numeric codes: message identifiers for device,
 * PakBus router, security and server sessions, setting identifiers for devices and the server,
 * result and status codes, observer notifications and access levels. Every member has an explicit
 * value, so declaration order carries no meaning and members can be moved without effect, while
 * changing a number changes what every cast of that member yields. No number is shared between two
 * of the six message enums, so an incoming message number matches a member of at most one of them.
 * There are no methods, fields or shared state, and each enum stands alone.
 */
namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Values fall in two bands, 203–392 and 1001–1052, and are not declared in numeric order. A
    /// reply code cannot be derived from its command by arithmetic: ClockCheckCmd 255 pairs by name
    /// with ClockCheckAck 256, but SetSettingsCmd 203 pairs with SetSettingsAck 231 and ClockSetCmd
    /// 206 with ClockSetAck 208. No member is 0, so default(LoggerNetDeviceMessages) and an
    /// unassigned field of this type match no named member.
    /// </summary>
    public enum LoggerNetDeviceMessages {
        SetSettingsCmd = 203,
        SetSettingsAck = 231,
        ClockSetCmd = 206,
        ClockSetAck = 208,
        ClockSetStopCmd = 361,
        ClockSetStopAck = 362,
        ClockCheckCmd = 255,
        ClockCheckAck = 256,
        ClockCheckStopCmd = 360,
        ProgramFileSendCmd = 232,
        ProgramFileSendAck = 233,
        /// <summary>
        /// This code sits at 1029 in the upper band, well away from its neighbours at 232–234, so a
        /// range test such as value &lt; 1000 does not cover every member whose name begins with
        /// ProgramFileSend.
        /// </summary>
        ProgramFileSendAbortCmd = 1029,
        ProgramFileSendStatusNotification = 234,
        ProgFileSendExtendedStatusNotification = 385,
        ProgramFileReceiveCmd = 235,
        ProgramFileReceiveAck = 236,
        ProgramFileReceiveContinueCmd = 237,
        RFQualityTestCmd = 238,
        RFQualityTestAck = 239,
        ManualQueryCmd = 246,
        ManualQueryAck = 247,
        ManualPollCmd = 230,
        ManualPollAck = 254,
        ManualPollStopCmd = 367,
        LowLevelLogAdviseStartCmd = 248,
        LowLevelLogAdviseNotification = 249,
        LowLevelLogAdviseContinueCmd = 250,
        LowLevelLogAdviseStopCmd = 251,
        GetLoggerTableDefinitionsCmd = 252,
        GetLoggerTableDefinitionsAck = 253,
        HoleAdviseStartCmd = 257,
        HoleAdviseStartAck = 349,
        HoleAdviseNotification = 258,
        HoleAdviseContinueCmd = 259,
        HoleAdviseStopCmd = 260,
        HoleAdviseStoppedNotification = 279,
        ResizeTableCmd = 266,
        ResizeTableAck = 267,
        TerminalEmulationStartCmd = 268,
        TerminalEmulationStartAck = 269,
        TerminalEmulationSendCmd = 270,
        TerminalEmulationSendAck = 284,
        TerminalEmulationReceiveNotification = 271,
        TerminalEmulationStopCmd = 272,
        ConnectionManagementStartCmd = 273,
        ConnectionManagementStartAck = 278,
        ConnectionManagementStatusNotification = 274,
        ConnectionManagementStopCmd = 275,
        SetVariableCmd = 276,
        SetVariableAck = 277,
        OverrideSettingsStartCmd = 287,
        OverrideSettingsStartAck = 288,
        OverrideSettingsStopCmd = 289,
        FilesEnumerateCmd = 290,
        FilesEnumerateAck = 291,
        FileSendCmd = 292,
        FileSendAck = 293,
        FileSendStatusNotification = 294,
        FileReceiveCmd = 295,
        FileReceiveAck = 296,
        FileReceiveContinueCmd = 297,
        FileDeleteCmd = 298,
        FileDeleteAck = 299,
        FileAttributesChangeCmd = 300,
        FileAttributesChangeAck = 301,
        DiskFormatCmd = 302,
        DiskFormatAck = 303,
        SettingsEnumerateStartCmd = 304,
        SettingsEnumerateNotification = 305,
        SettingsEnumerateOverrideNotification = 306,
        SettingsEnumerateOverrideStopNotification = 307,
        SettingsEnumerateStopCmd = 308,
        SettingsEnumerateStoppedNotification = 309,
        LoggerQueryStartCmd = 310,
        LoggerQueryStatusNotification = 311,
        LoggerQueryStopCmd = 312,
        LoggerQueryStoppedNotification = 313,
        CollectAreasEnumerateStartCmd = 314,
        CollectAreasEnumerateAddedNotification = 315,
        CollectAreasEnumerateDeletedNotification = 316,
        CollectAreasEnumerateStopCmd = 317,
        CollectAreasEnumerateStoppedNotification = 318,
        CollectAreaSettingsEnumerateStartCmd = 319,
        CollectAreaSettingsEnumerateNotification = 320,
        CollectAreaSettingsEnumerateStopCmd = 321,
        CollectAreaSettingsEnumerateStoppedNotification = 322,
        CollectAreaSettingsSetCmd = 324,
        CollectAreaSettingsSetAck = 325,
        InputLocationsAreaCreateCmd = 326,
        InputLocationsAreaCreateAck = 327,
        FinalStorageAreaCreateCmd = 328,
        FinalStorageAreaCreateAck = 329,
        CollectAreaResetCmd = 388,
        CollectAreaResetAck = 389,
        CollectAreaDeleteCmd = 330,
        CollectAreaDeleteAck = 331,
        SelectiveManualPollCmd = 332,
        SelectiveManualPollStopCmd = 333,
        SelectiveManualPollAck = 334,
        ProgramFileAssociateStartCmd = 335,
        ProgramFileAssociateStartAck = 336,
        ProgramFileAssociateSendCmd = 337,
        ProgramFileAssociateSendAck = 338,
        TogglePortOrFlagCmd = 339,
        TogglePortOrFlagAck = 340,
        TablesEnumerateStartCmd = 341,
        TablesEnumerateStartAck = 342,
        TablesEnumerateStoppedNotification = 343,
        TablesEnumerateTableAddedNotification = 344,
        TablesEnumerateTableDeletedNotification = 345,
        TablesEnumerateTableEnabledNotification = 346,
        TablesEnumerateAreasNotification = 347,
        TablesEnumerateStopCmd = 348,
        HolesDeleteCmd = 350,
        HolesDeleteAck = 351,
        TableResetCmd = 354,
        TableResetAck = 355,
        CollectScheduleResetCmd = 352,
        CollectScheduleResetAck = 353,
        ManageCommResourceStartCmd = 356,
        ManageCommResourceStartAck = 357,
        ManageCommResourceStopCmd = 358,
        ManageCommResourceStoppedNotification = 359,
        FileControlCmd = 386,
        FileControlAck = 387,
        TableAreaCloneCmd = 390,
        TableAreaCloneAck = 391,
        /// <summary>
        /// The member name AnnounceAccessLevel appears in four of these enums with different
        /// numbers: 392 here, 520, 723 and 189. Comparing such members by name, for example through
        /// ToString, is therefore not the same as comparing their values.
        /// </summary>
        AnnounceAccessLevel = 392,
        /// <summary>
        /// The upper band starts here. Between 392 and 1001 no number is used by this enum.
        /// </summary>
        IdentifyCmd = 1001,
        IdentifyAck = 1002,
        IdentifyLoggerProtocolCmd = 1003,
        IdentifyLoggerProtocolStatusNotification = 1004,
        IdentifyLoggerProtocolStopCmd = 1005,
        IdentifyLoggerProtocolStoppedNotification = 1006,
        SettingsEnumerateStatusNotification = 1007,
        SelectiveManualPollStatusNotification = 1008,
        ManualPollStatusNotification = 1009,
        GetVariableCmd = 1010,
        GetVariableAck = 1011,
        FindPakBusNeighboursStartCmd = 1012,
        FindPakBusNeighboursStartAck = 1013,
        FindPakBusNeighboursStopCmd = 1014,
        FindPakBusNeighboursStoppedNotification = 1015,
        DataMonitorStartCmd = 1016,
        DataMonitorStartAck = 1017,
        DataMonitorNotification = 1018,
        DataMonitorStopCmd = 1019,
        DataMonitorStopNotification = 1020,
        TableAreaCloneExCmd = 1021,
        TableAreaCloneExAck = 1022,
        GetLinkWFMsgsCmd = 1027,
        GetLinkWFMsgsAck = 1028,
        GetProgramStatisticsCmd = 1030,
        GetProgramStatisticsAck = 1031,
        DumpClassicLoggerStatisticsCmd = 1042,
        DumpClassicLoggerStatisticsAck = 1043,
        ChangeClassicLoggerStatCmd = 1044,
        ChangeClassicLoggerStatAck = 1045,
        DeviceSynchroniseDeviceFilesCmd = 1046,
        DeviceSynchroniseDeviceFilesStatusNotification = 1047,
        DeviceSynchroniseDeviceFilesAck = 1048,
        ResetLinkTimeRemainingCmd = 1049,
        ResetLinkTimeRemainingAck = 1050,
        ClassicSendACmd = 1051,
        ClassicSendAAck = 1052,
    }

    /// <summary>
    /// Setting identifiers run from 1 to 122, and 7 and 93–101 are unused. Casting one of those
    /// numbers gives an unnamed value for which Enum.IsDefined returns false and ToString returns
    /// the digits, for example "7".
    /// </summary>
    public enum LoggerNetDeviceSettings
    {
        ClkChkSched = 1,
        MaxTimeOnline = 2,
        MaxPktSize = 3,
        ExtraRespTime = 4,
        CollectSched = 5,
        SecurityCode = 6,
        ArrayCtrl = 8,
        ErrorRate = 9,
        DoHoleCollect = 10,
        BaudRate = 11,
        SwitchID = 12,
        LgrProg = 13,
        LowLevelPoll = 14,
        ComPortID = 15,
        Bmp1StationID = 16,
        Bmp3StationID = 17,
        CollectViaAdvise = 18,
        TablesToExclude = 19,
        TzDiff = 20,
        TableSizeFactor = 21,
        CommEnabled = 22,
        StatUpdateInt = 23,
        DialStrList = 24,
        PhoneModemType = 25,
        PhoneNo = 26,
        SettingsOverridden = 27,
        DataCollectionEnabled = 28,
        BmpFrameType = 29,
        QtracsEalDir = 30,
        QtracsPollInt = 31,
        QtracsMctNo = 32,
        QtracsDialNowDir = 33,
        DataBrokerId = 34,
        MaxInlocsPerRequest = 35,
        CallBackEnabled = 36,
        CallBackIdentifier = 37,
        InputLocationLabels = 38,
        RfUseF = 39,
        RfUseU = 40,
        RfUseW = 41,
        HoleAdditionEnabled = 42,
        UdpAddress = 43,
        UdpPort = 44,
        UdpFirstPacketDelay = 45,
        UdpSendNullAttention = 46,
        Bmp1MutexName = 47,
        GenericDialScript = 48,
        GenericEndScript = 49,
        GenericHalfDuplex = 50,
        GenericRaiseDtr = 51,
        GenericRtsCtsUse = 52,
        Bmp1LowLevelDelay = 53,
        PakbusRouteBroadcastInterval = 54,
        PakbusNodeIdentifier = 55,
        DefaultScheduleEnabled = 56,
        DefaultCacheData = 57,
        DefaultDataFileOutputOption = 58,
        DefaultDataFileOutputName = 59,
        DefaultDataFileTimeStampResolution = 60,
        DefaultDataFileOutputFormat = 61,
        DefaultDataFileToaHeaderFormat = 62,
        UseTapiDialingProperties = 63,
        TapiCountryCode = 64,
        TapiAreaCode = 65,
        TapiDialString = 66,
        SecondaryCollectScheduleEnabled = 67,
        StayOnCollectSchedule = 68,
        RootDelayBeforeReopen = 69,
        MaxBaudRate = 70,
        PakbusBeaconInterval = 71,
        PakbusPortIsDialed = 72,
        Rf400NetworkID = 73,
        Rf400RadioID = 74,
        Rf400AttentionChar = 75,
        Rf95DialRetries = 76,
        Rf95CustomDialString = 77,
        /// <summary>
        /// Identifier 78 shares its name with the TableDefsPolicy enum further down, whose members
        /// are 1 and 2. This member is the number of the setting, not one of those values.
        /// </summary>
        TableDefsPolicy = 78,
        PakbusComputerId = 79,
        Bmp5CallBackEnabled = 80,
        DefaultTableFileFormat = 81,
        TcpCallbackPort = 82,
        DelayHangup = 83,
        CollectPortsAndFlags = 84,
        DelayCommsAfterOpen = 85,
        PakbusRouterName = 86,
        AirlinkDeviceId = 87,
        CacheIPAddress = 88,
        CurrentProgramName = 89,
        UserDescription = 90,
        MaxCacheTableSize = 91,
        CreateCacheTablesOnlyInMemory = 92,
        /// <summary>
        /// Numbering resumes at 102 after CreateCacheTablesOnlyInMemory at 92.
        /// </summary>
        PreventTcpOpen = 102,
        TcpCallbackVerifyTime = 103,
                SnmpAgentAddress = 104,
        SnpReadCommunity = 105,
        SnmpReadWriteCommunity = 106,
        FtpAuthorization = 107,
        DunEntryName = 108,
        PakbusVerifyInterval = 109,
        PakbusTcpMaintainedNodes = 110,
        FileSynchMode = 111,
        FileSynchScheduleBase = 112,
        FileSynchScheduleInterval = 113,
        FileSynchControlEx =114,
        PakbusTcpOutAddresses = 115,
        TcpPassword = 116,
        RescheduleOnData = 117,
        DeleteFilesAfterSynch = 118,
        RwisFTPPort = 119,
        RwisFtpUsePassive = 120,
        RfTdPollInterval = 121,
        SerialUseSimplifiedIO = 122
    }

    /// <summary>
    /// Of all these enums, only this one and ProgramFileSendStatus name the value 0. An unassigned
    /// LoggerNetResponse therefore reads as TransactionSucceeded. The codes jump from 0 to 101, and
    /// 105–107 are unused.
    /// </summary>
    public enum LoggerNetResponse {
        TransactionSucceeded = 0,
        NetmapVersionInvalid = 101,
        DeviceNameInvalid = 102,
        UnknownDevice = 103,
        DeviceIsBeingEdited = 104,
        UnableToAttach = 108,
        UnknownDeviceType = 109,
        NameInUse = 110,
        NothingToChange = 111
    }

    /// <summary>
    /// Values are contiguous from 501 to 521 and are declared in numeric order.
    /// </summary>
    public enum LoggerNetPakbusRouterMessages {
        PakBusRouterListNodesCmd = 501,
        PakbusRouterListNodesAck = 502,
        PakbusRouterGetSettingsCmd = 503,
        PakbusRouterGetSettingsAck = 504,
        PakbusRouterSetSettingsCmd = 505,
        PakbusRouterSetSettingsAck = 506,
        PakbusRouterPakBusLinksEnumerateStartCmd = 507,
        PakbusRouterPakBusLinksEnumerateStartAck = 508,
        PakbusRouterPakBusLinksEnumerateLinksNotification = 509,
        PakbusRouterPakBusLinksEnumerateStopCmd = 510,
        PakbusRouterPakBusLinksEnumerateStoppedNotification = 511,
        PakbusRouterResetRouterCmd = 512,
        PakbusRouterResetRouterAck = 513,
        PakbusRouterPingCmd = 514,
        PakbusRouterPingAck = 515,
        PakbusRouterManageCommResourceStartCmd = 516,
        PakbusRouterManageCommResourceAck = 517,
        PakbusRouterManageCommResourceStopCmd = 518,
        PakbusRouterManageCommResourceStoppedNotification = 519,
        AnnounceAccessLevel = 520,
        PakbusRouterAnnouncePakBusAddress = 521
    }

    /// <summary>
    /// 102 and 103 also name DeviceNameInvalid and UnknownDevice in LoggerNetResponse. The same int
    /// reads as RootNotFound when cast to this type but as DeviceNameInvalid when cast to
    /// LoggerNetResponse, so the enum a number is cast to decides its name.
    /// </summary>
    public enum LoggerNetResponseMoveBranch {
        RootNotFound = 102,
        AnchorNotFound = 103
    }

    /// <summary>
    /// Starts at 1, so 0 and an unassigned value of this type match no member.
    /// </summary>
    public enum LoggerNetResponseOpenDeviceByID {
        SessionOpened = 1,
        DeviceDoesNotExist = 2,
        SessionNotUnique = 3
    }

    /// <summary>
    /// Values span 701–723 with only 717 unused, and the declaration begins at 716 rather than at
    /// the lowest number.
    /// </summary>
    public enum LoggerNetSecurity2Messages {
        MonitorStatusStartCmd = 716,
        MonitorStatusNotification = 718,
        MonitorStatusStopCmd = 719,
        MonitorStatusStoppedNotification = 720,
        EnableCmd = 721,
        EnableAck = 722,
        EnumerateAccountsStartCmd = 701,
        EnumerateAccountsStartAck = 702,
        EnumerateAccountsNotification = 703,
        EnumerateAccountsStopCmd = 704,
        EnumerateAccountsStoppedNotification = 705,
        LockStartCmd = 706,
        LockStartAck = 707,
        LockStopCmd = 708,
        LockStoppedNotification = 709,
        AddAccountCmd = 710,
        AddAccountAck = 711,
        DeleteAccountCmd = 712,
        DeleteAccountAck = 713,
        ChangeAccountCmd = 714,
        ChangeAccountAck = 715,
        AnnounceAccessLevel = 723
    }

    /// <summary>
    /// Values cover 601–630 without gaps but are declared out of order. For example,
    /// GetGroupInformationCmd 621 is declared before AddGroupCmd 603.
    /// </summary>
    public enum LoggerNetSecurityMessages {
        EnumerateGroupsCmd = 601,
        EnumerateGroupsAck = 602,
        GetGroupInformationCmd = 621,
        GetGroupInformationAck = 622,
        AddGroupCmd = 603,
        AddGroupAck = 604,
        ChangeGroupPermissionsCmd = 605,
        ChangeGroupPermissionsAck = 606,
        GroupChangedNotification = 627,
        DeleteGroupCmd = 607,
        DeleteGroupAck = 608,
        EnumerateAccountsCmd = 609,
        EnumerateAccountsAck = 610,
        GetAccountInformationCmd = 611,
        GetAccountInformationAck = 612,
        GetOwnAccountInformationCmd = 623,
        GetOwnAccountInformationAck = 624,
        AddAccountCmd = 613,
        AddAccountAck = 614,
        ChangeAccountPassWordCmd = 615,
        ChangeAccountPassWordAck = 616,
        ChangeOwnAccountPassWordCmd = 625,
        ChangeOwnAccountPassWordAck = 626,
        ChangeAccountGroupCmd = 617,
        ChangeAccountGroupAck = 618,
        AccountChangedNotification = 628,
        DeleteAccountCmd = 619,
        DeleteAccountAck = 620,
        EnumerateTransactionsCmd = 629,
        EnumerateTransactionsAck = 630
    }

    /// <summary>
    /// Values fall in two bands, 101–198 and 901–962, with unused numbers such as 108–109, 121–122,
    /// 184 and 931–944. As with the device messages, replies are not a fixed offset from commands:
    /// SetSettingsCmd is 103 but SetSettingsAck is 123.
    /// </summary>
    public enum LoggerNetServerMessages {
        GetSettingsCmd = 101,
        SettingsNotification = 102,
        SetSettingsCmd = 103,
        SetSettingsAck = 123,
        EnumerateNetworkMapCmd = 104,
        NetworkMapNotification = 105,
        OpenDeviceSessionCmd = 114,
        /// <summary>
        /// This command sits in the upper band even though its neighbours are in the 100s. Its
        /// reply is spelled ByID rather than ById, which matters for Enum.Parse because that call
        /// is case-sensitive by default.
        /// </summary>
        OpenDeviceSessionByIdCmd = 905,
        OpenDeviceSessionByIDAck = 906,
        AddDeviceCmd = 106,
        AddDeviceAck = 107,
        RenameDeviceCmd = 110,
        RenameDeviceAck = 111,
        DeleteBranchCmd = 112,
        DeleteBranchAck = 113,
        MoveBranchCmd = 119,
        MoveBranchAck = 120,
        LogAdviseStartCmd = 115,
        LogAdviseNotification = 116,
        LogAdviseContinueCmd = 117,
        LogAdviseStopCmd = 118,
        LogOnCmd = 124,
        LogOnAck = 125,
        ModemEnumerateCmd = 128,
        ModemEnumerateAck = 129,
        ModemGetInformationCmd = 130,
        ModemGetInformationAck = 131,
        ModemChangeCmd = 132,
        ModemChangedNotification = 133,
        ModemChangedAck = 134,
        ModemAddCmd = 135,
        ModemAddAck = 136,
        ModemDeleteCmd = 137,
        ModemDeleteAck = 138,
        CloneSessionCmd = 127,
        AddLogMessageCmd = 140,
        AddLogMessageAck = 141,
        GetServerClockCmd = 144,
        GetServerClockAck = 145,
        DataBrokersEnumerateCmd = 146,
        DataBrokersEnumerateNotification = 147,
        DataBrokersEnumerateStopCmd = 148,
        OpenDataBrokerSessionCmd = 149,
        OpenDataBrokerSessionAck = 150,
        OpenActiveDataBrokerSessionCmd = 151,
        OpenActiveDataBrokerSessionAck = 152,
        DescribeDeviceRelationsCmd = 153,
        DescribeDeviceRelationsAck = 154,
        EnumerateTAPILinesStartCmd = 155,
        EnumerateTAPILinesStartedNotification = 156,
        EnumerateTAPILinesLineAddedNotification = 157,
        EnumerateTAPILinesLineRemovedNotification = 158,
        EnumerateTAPILinesStopCmd = 159,
        EnumerateTAPILinesStoppedNotification = 160,
        EnumerateCountriesCmd = 161,
        EnumerateCountriesAck = 162,
        BatchModeStartCmd = 169,
        BatchModeStartAck = 170,
        BatchModeStopCmd = 171,
        BatchModeStopAck = 172,
        GetCurrentLocaleCmd = 173,
        GetCurrentLocaleAck = 174,
        TranslateDialingStringCmd = 175,
        TranslateDialingStringAck = 176,
        EnumeratePakBusRoutersStartCmd = 177,
        EnumeratePakBusRoutersStartAck = 178,
        EnumeratePakBusRoutersNotification = 179,
        EnumeratePakBusRoutersStopCmd = 180,
        EnumeratePakBusRoutersStoppedNotification = 181,
        OpenPakBusRouterSessionCmd = 182,
        OpenPakBusRouterSessionAck = 183,
        ListDeviceDefaultSettingsCmd = 185,
        ListDeviceDefaultSettingsAck = 186,
        OpenSecuritySessionCmd = 187,
        OpenSecuritySessionAck = 188,
        AnnounceAccessLevel = 189,
        ListComPortsCmd = 190,
        ListComPortsAck = 191,
        EnumeratePakbusRouterNamesStartCommand = 192,
        EnumeratePakbusRouterNamesStartAcknowledgement = 193,
        EnumeratePakbusRouterNamesNotification = 194,
        EnumeratePakbusRouterNamesStopCommand = 195,
        EnumeratePakbusRouterNamesStoppedNotification  = 196,
        OpenNamedPakbusRouterSessionCommand  = 197,
        OpenNamedPakbusRouterSessionAcknowledgement  = 198,
        LockNetworkStartCmd = 901,
        LockNetworkStartAck = 902,
        LockNetworkStopCmd = 903,
        LockNetworkStoppedNotification = 904,
        ListDiscsCmd = 907,
        ListDiscsAck = 908,
        ListDirectoryFilesCmd = 909,
        ListDirectoryFilesAck = 910,
        CreateDirectoryCmd = 911,
        CreateDirectoryAck = 912,
        DescribeDeviceRelationsExCmd = 913,
        DescribeDeviceRelationsExAck = 914,
        CreateBackupFileCmd = 915,
        CreateBackupFileAck = 916,
        RestoreSnapshotCmd = 917,
        RestoreSnapshotAck = 918,
        ClearLogFilesCmd = 919,
        ClearLogFilesAck = 920,
        ZipLogFilesCmd = 921,
        ZipLogFilesAck = 922,
        RetrieveFileCommand = 923,
        RetrieveFileAck = 924,
        RetrieveFileContinueCommand = 925,
        RetrieveFileFragmentAck = 926,
        /// <summary>
        /// Four consecutive numbers, 927 to 930, are named for the start, challenge, response and
        /// ack steps of one logon sequence.
        /// </summary>
        LogonExStartCmd = 927,
        LogonExChallenge = 928,
        LogonExResponse = 929,
        LogonExAck = 930,
        EnumerateSubnetViewsStartCmd = 945,
        EnumerateSubnetViewsNotification = 946,
        EnumerateSubnetViewsStopCmd = 947,
        EnumerateSubnetViewsStoppedNotification = 948,
        MonitorSubnetViewStartCmd = 949,
        MonitorSubnetViewNotification = 950,
        MonitorSubnetViewStopCmd = 951,
        MonitorSubnetViewStoppedNotification = 952,
        AddSubnetViewCmd = 953,
        AddSubnetViewAck = 954,
        ChangeSubnetViewCmd = 955,
        ChangeSubnetViewAck = 956,
        RemoveSubnetViewCmd = 957,
        RemoveSubnetViewAck = 958,
        EnumerateSubnetViewMapStartCmd = 959,
        EnumerateSubnetViewMapNotification = 960,
        EnumerateSubnetViewMapStopCmd = 961,
        EnumerateSubnetViewMapStoppedNotification = 962
    }

    /// <summary>
    /// Identifiers run from 1 to 27 with 10 unused. The last five members start with a lower-case
    /// letter, so parsing by name must use that exact spelling.
    /// </summary>
    public enum LoggerNetServerSettings {
        ScheduledOn = 1,
        TranSettings = 2,
        CommsSettings = 3,
        StateSettings = 4,
        LowSettings = 5,
        Bmp1ComputerId = 6,
        CommEnabled = 7,
        CheckPassWd = 8,
        SystemClk = 9,
        PakBusComputerId = 11,
        UseGlobalPakBusRouter = 12,
        IpManagerPort = 13,
        IpManagerKey = 14,
        CqrSettings = 15,
        AutoBackupEnabled = 16,
        AutoBackupBase = 17,
        AutoBackupInterval = 18,
        AutoBackupIncludeCache = 19,
        AutoBackupExtraPaths = 20,
        AutoBackupPath = 21,
        AutoBackupBaleCount = 22,
        minConfigRewriteInterval = 23,
        workingDir = 24,
        applicationDir = 25,
        dirSeparator = 26,
        userNotes = 27
    }

    /// <summary>
    /// Values run 1–25, 29–57 and 70–72, and 26–28 and 58–69 are unused. These numbers overlap
    /// freely with the small status enums below, so an int alone does not tell which enum it
    /// belongs to.
    /// </summary>
    public enum ObserverMessage {
        ReceivedDeviceSettings = 1,
        NetworkMapUpdate = 2,
        NetworkMapNotification = 3,
        SelectedDevice = 4,
        ReceivedDeviceCollectAreaSettings = 5,
        SettingEdited = 6,
        Cancelled = 7,
        ServerConnectionConnected = 8,
        CollectAreaChanged = 9,
        TapiLinesUpdated = 10,
        CountryCodesReceived = 11,
        ComPortsListReceived = 12,
        ModemListUpdated = 13,
        ClockChecked = 14,
        ClockSet = 15,
        ReceivedPakbusNodes = 16,
        ReceivedPakbusSettings = 17,
        TranslatedDialingString = 18,
        AccessLevelChanged = 19,
        ProgramFileSendStatus = 20,
        ReceivedWorkingDirectory = 21,
        NetworkLocked = 22,
        NetworkUnlocked = 23,
        UserMessage = 24,
        ShutDown = 25,
        ReceivedDefaultDeviceSettings = 29,
        CollectAreasUpdatedNotification = 30,
        ReceivedAllDeviceSettings = 31,
        ResetGUI = 32,
        ReceivedLoggerNetSetting = 33,
        TableDefinitionsAck = 34,
        ApplyFinished = 35,
        DeviceAdded = 36,
        DeviceDeleted = 37,
        DeviceRenamed = 38,
        UndoRedoStateChanged = 39,
        StatDeviceReady = 40,
        Statistic = 41,
        DeletingDevice = 42,
        RestoringDevice = 43,
        Connecting = 44,
        ConnectionStatusUpdate = 45,
        ConnectionFailed = 46,
        BackupCompleted = 47,
        SnapshotRestored = 48,
        ConnectionCancelled = 49,
        NetworkRestored = 50,
        RecvPakBusSettingsFailed = 51,
        ServerSettings = 52,
        BranchMoved = 53,
        FriendlyComPortsListReceived = 54,
        ProgramFileSendAck = 55,
        LockRejected = 56,
        RefreshNetworkView = 57,
        ImpendingDestroy = 70,
        DeviceAccessLevelChanged = 71,
        ReceivedDeviceRelationMap = 72
    }

    /// <summary>
    /// Codes are contiguous from 0 to 11. Both 0 and 1 carry success names, so a test against
    /// SuccessConcluded alone treats SuccessFileBeingSent like any other code.
    /// </summary>
    public enum ProgramFileSendStatus {
        SuccessConcluded = 0,
        SuccessFileBeingSent = 1,
        LoggerDidNotCompile = 2,
        LoggerNoComm = 3,
        InvalidSecurity = 4,
        StorageBufferFull = 5,
        CommDisabled = 6,
        CouldNotReadTableDefs = 7,
        TransactionAborted = 8,
        InvalidFileName = 9,
        FileInaccessable = 10,
        RootDirFull = 11
    }

    /// <summary>
    /// The same name maps to different numbers across these result enums: InvalidSecurity is 3
    /// here, 4 in ProgramFileSendStatus and 12 in SelectiveManualPollResponse. A code must be cast
    /// to the enum of the reply it came with.
    /// </summary>
    public enum ProgramStatisticsResponse {
        Success = 1,
        CommFailed = 2,
        InvalidSecurity = 3,
        InvalidTransaction = 4,
        CommsDisabled = 5
    }

    /// <summary>
    /// Levels ascend in steps of 1000, and C# relational operators compare the underlying numbers.
    /// So Administrator (4000) &gt; StationManager (3000), and a test like level &gt;= Operator
    /// admits Operator, StationManager, Administrator and Root. A number between steps, such as
    /// 2500, casts without error but matches no member.
    /// </summary>
    public enum SecurityIntAccessLevels {
        ReadOnly = 1000,
        Operator = 2000,
        StationManager = 3000,
        Administrator = 4000,
        Root = 5000
    }

    /// <summary>
    /// Codes are contiguous from 1 to 12, and 0 names no member.
    /// </summary>
    public enum SelectiveManualPollResponse {
        Success = 1,
        InvalidTransaction = 2,
        CollectAreaNotExist = 3,
        InvalidPriority = 4,
        CommsDisabled = 5,
        CommsFailedBeforeData = 6,
        CommsFailedSomeData = 7,
        CollectionAborted = 8,
        TableDefsInvalid = 9,
        LoggerLocked = 10,
        FileIOFailed = 11,
        InvalidSecurity = 12
    }

    /// <summary>
    /// Reasons are contiguous from 1 to 11, and an unassigned value (0) matches none of them.
    /// </summary>
    public enum SessionClosedReasons {
        OpenFailed = 1,
        InsuffientResources = 2,
        ServerDeleted = 3,
        Normal = 4,
        HeartBeatFailed = 5,
        SocketFailed = 6,
        ServerClosed = 7,
        ConnectFailed = 8,
        ManualDisconnect = 9,
        LogonFailed = 10,
        UnsupportedServer = 11
    }

    /// <summary>
    /// Codes are contiguous from 1 to 12. Several names here, such as PermissionDenied 8 and
    /// InvalidTransNum 9, differ in number from similarly named codes in other enums.
    /// </summary>
    public enum SetVariableResponse {
        VariableWasSet = 1,
        ColumnUnsettable = 2,
        InvalidTableName = 3,
        InvalidColumnName = 4,
        DataTypeCannotBeTranslated = 5,
        CommunicationLinkFail = 6,
        CommunicationDisabled = 7,
        PermissionDenied = 8,
        InvalidTransNum = 9,
        InvalidDataType = 10,
        InvalidSubscript = 11,
        TableDefinitionsOutofDate = 12
    }

    /// <summary>
    /// Only 1 and 2 are named, so an unassigned TableDefAction (0) is neither Merge nor Reset.
    /// </summary>
    public enum TableDefAction {
        Merge = 1,
        Reset = 2
    }

    /// <summary>
    /// The three TableDef result enums reuse the same small numbers: 1 reads as TableAdded,
    /// TransWillContinue or Updated depending on which of them it is cast to.
    /// </summary>
    public enum TableDefEnumChangeResponse {
        TableAdded = 1,
        TableDeleted = 2,
        TableChanged = 3
    }

    public enum TableDefEnumResponse {
        TransWillContinue = 1,
        TransCancelled = 2,
        TransNumNotUnique = 3
    }

    /// <summary>
    /// Codes are contiguous from 1 to 7.
    /// </summary>
    public enum TableDefUpdateResponse {
        Updated = 1,
        TransAlreadyInProgress = 2,
        SecurityViolation = 3,
        CommFailure = 4,
        CommDisabled = 5,
        InvalidTransNum = 6,
        NetMapLocked = 7
    }

    /// <summary>
    /// These are the values for the device setting that LoggerNetDeviceSettings numbers 78. Only 1
    /// and 2 are named.
    /// </summary>
    public enum TableDefsPolicy {
        StopCollection = 1,
        ApplyDifferences = 2
    }
}
