namespace Settings
{
    public class SettingsGlobals : SettingsBase
    {
        public override int OrderId => 1;
    }

    public class SettingsPNTStartup : SettingsBase
    {
        public override int OrderId => 2;
    }

    public class SettingsGeneral : SettingsBase
    {
        public override int OrderId => 3;
    }

    public class SettingsAlignmentSelectionPrompts : SettingsBase
    {
        public override int OrderId => 4;
    }

    public class SettingsPartSelectionHelper : SettingsBase
    {
        public override int OrderId => 5;
    }

    public class SettingsNetworkQuantityLbl : SettingsBase
    {
        public override int OrderId => 6;
    }

    public class SettingsFeatureLineFromPipes : SettingsBase
    {
        public override int OrderId => 7;
    }

    public class SettingsCreateProfileOfPipes : SettingsBase
    {
        public override int OrderId => 8;
    }

    public class SettingsSwapMultipleNetworkParts : SettingsBase
    {
        public override int OrderId => 9;
    }

    public class SettingsMatchNetworkParts : SettingsBase
    {
        public override int OrderId => 10;
    }

    public class SettingsSplitPipeWithStructure : SettingsBase
    {
        public override int OrderId => 11;
    }

    public class SettingsRenameParts : SettingsBase
    {
        public override int OrderId => 12;
    }

    public class SettingsModifyPartDescriptions : SettingsBase
    {
        public override int OrderId => 13;
    }

    public class SettingsModifyPartReference : SettingsBase
    {
        public override int OrderId => 14;
    }

    public class SettingsModifyPartStylesRulesMats : SettingsBase
    {
        public override int OrderId => 15;
    }

    public class SettingsSwitchPipeStartEndCoords : SettingsBase
    {
        public override int OrderId => 16;
    }

    public class SettingsModifyPipeHydraulicProperties : SettingsBase
    {
        public override int OrderId => 17;
    }

    public class SettingsSetRimElevations : SettingsBase
    {
        public override int OrderId => 18;
    }

    public class SettingsSetPipeDepthFromRim : SettingsBase
    {
        public override int OrderId => 19;
    }

    public class SettingsAdjustConnectedPipesElev : SettingsBase
    {
        public override int OrderId => 20;
    }

    public class SettingsSetSumpDepths : SettingsBase
    {
        public override int OrderId => 21;
    }

    public class SettingsPipeSlopeSingleMultiple : SettingsBase
    {
        public override int OrderId => 22;
    }

    public class SettingsAssignStructureDropValues : SettingsBase
    {
        public override int OrderId => 23;
    }

    public class SettingsAssignStructureSkips : SettingsBase
    {
        public override int OrderId => 24;
    }

    public class SettingsAssignPipeSlopeValues : SettingsBase
    {
        public override int OrderId => 25;
    }

    public class SettingsAdjustPipeElevationsToSurface : SettingsBase
    {
        public override int OrderId => 26;
    }

    public class SettingsRaiseLowerPipes : SettingsBase
    {
        public override int OrderId => 27;
    }

    public class SettingsDaylightPipeToSurface : SettingsBase
    {
        public override int OrderId => 28;
    }

    public class SettingsServiceConnections : SettingsBase
    {
        public override int OrderId => 29;
    }

    public class SettingsServicesTable : SettingsBase
    {
        public override int OrderId => 30;
    }

    public class SettingsCrossingPipeLabel : SettingsBase
    {
        public override int OrderId => 31;
    }

    public class SettingsCrossingPipeTable : SettingsBase
    {
        public override int OrderId => 32;
    }

    public class SettingsPipeLabel : SettingsBase
    {
        public override int OrderId => 33;
    }

    public class SettingsLabelProfileViewParts : SettingsBase
    {
        public override int OrderId => 34;
    }

    public class SettingsDrawPartsInPView : SettingsBase
    {
        public override int OrderId => 35;
    }

    public class SettingsMergeNetworks : SettingsBase
    {
        public override int OrderId => 36;
    }

    public class SettingsSplitMergeParts : SettingsBase
    {
        public override int OrderId => 37;
    }

    public class SettingsExcavationSurfaceFromPipes : SettingsBase
    {
        public override int OrderId => 38;
    }

    public class SettingsFindReplaceNameDesc : SettingsBase
    {
        public override int OrderId => 39;
    }

}
