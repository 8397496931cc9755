namespace FortuneKit.Domain;

public enum Gender
{
    Unspecified,
    Male,
    Female,
    Unknown,
}
