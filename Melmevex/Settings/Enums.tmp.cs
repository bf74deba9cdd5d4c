namespace Settings.Enums
{
    public enum AlignMode { }
    public enum SlopeMode { }
    public enum SelectionMode { }
    public enum YesNo { }
    public enum UnitType { }
    public enum PipeLengthType { }
    public enum PartDescriptionMode { }
}
