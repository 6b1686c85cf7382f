namespace EnumClassesLib
{
    // The namespace is imported by PriorityTypes.cs; the enum classes it once held live in EnvironmentVariables.
}
