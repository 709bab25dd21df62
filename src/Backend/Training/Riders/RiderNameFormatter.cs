namespace Sydenor.Backend.Training.Riders {
    public static class RiderNameFormatter {
        private const int MinFirstNameLength = 2;
        private const int MinLastNameLength = 2;

        public static string FormatName(RiderDisplayStyle style, string username, string firstName = null, string lastName = null) {
            // Both names need at least 2 characters, otherwise the username is used. For example
            // "Anna", "Berg" gives "A.Berg" with NameShort and "Anna Berg" otherwise.
            return FirstnameValid(firstName) && LastnameValid(lastName)
                ? style == RiderDisplayStyle.NameShort
                    ? $"{firstName[0]}.{lastName}"
                    : $"{firstName} {lastName}"
                : username;
        }

        private static bool FirstnameValid(string firstname) {
            return firstname?.Length >= MinFirstNameLength;
        }

        private static bool LastnameValid(string lastname) {
            return lastname?.Length >= MinLastNameLength;
        }
    }
}
