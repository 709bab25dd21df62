/*
 * Represents a device command as a type, an optional parameter object and an optional callback,
 * and reports the outcome through that callback as a CommandResponseStatus plus optional response
 * data. CommandWrapper pairs a command with the clock time it started and a timeout, so code that
 * polls CheckInvalidateAndInvoke can expire it with an Expired response. SimModeParameters is an
 * immutable slope and wind resistance pair that the command factory passes as a parameter.
 */
using System;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Commands {
    public sealed class Command {
        public CommandType Type { get; }
        public CommandAction Action { get; }

        public Object Parameters { get; }

        /// <summary>
        /// Pattern-matches Parameters against T. A null Parameters never matches, so the method
        /// returns false and typedParam is default(T): null for a class, 0 for an int.
        /// </summary>
        public bool GetTypedParam<T>(out T typedParam) {
            if (Parameters is T tParam) {
                typedParam = tParam;
                return true;
            }

            typedParam = default(T);
            return false;
        }

        public Command(CommandType type, CommandAction action) : this(type, null, action) { }

        public Command(CommandType type, object parameters, CommandAction action) {
            Type = type;
            Action = action;
            Parameters = parameters;
        }

        /// <summary>
        /// Action is optional, so with no callback the response is dropped without notice.
        /// </summary>
        public void InvokeAction(CommandResponseCode responseCode, object responseData = null) {
            Action?.Invoke(new CommandResponseStatus(Type, responseCode), responseData);
        }

        public void InvokeSuccessAction(object responseData = null) {
            Action?.Invoke(new CommandResponseStatus(Type, CommandResponseCode.Success), responseData);
        }

        /// <summary>
        /// Mixes the three members with the 397 multiplier; unchecked lets the multiplication wrap
        /// on overflow instead of throwing in a checked context.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                var hashCode = (Type.GetHashCode() * 397) ^ (Action != null ? Action.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Parameters != null ? Parameters.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
    public sealed class CommandResponseStatus {

        public CommandResponseCode ResponseCode { get; }
        public CommandType Type { get; }

        public bool IsSuccess => ResponseCode == CommandResponseCode.Success;

        public CommandResponseStatus(CommandType type, CommandResponseCode responseCode) {
            ResponseCode = responseCode;
            Type = type;
        }
    }
    public class CommandWrapper {

        /// <summary>
        /// Timeout used by the constructor that takes no explicit one.
        /// </summary>
        public static readonly TimeSpan DefaultCommandTimeout = TimeSpan.FromSeconds(3);

        public readonly Command Command;
        /// <summary>
        /// A clock reading, compared against Clock.Now when the wrapper is checked for expiry.
        /// </summary>
        public readonly TimeSpan StartTime;
        public readonly BaseParams Params;
        public readonly TimeSpan CommandTimeout;

        public CommandWrapper(Command command, TimeSpan startTime, BaseParams baseParams = null) : this(command, startTime, DefaultCommandTimeout, baseParams) {
        }

        public CommandWrapper(Command command, TimeSpan startTime, TimeSpan timeout, BaseParams baseParams = null) {
            Command = command;
            StartTime = startTime;
            Params = baseParams;
            CommandTimeout = timeout;
        }

        /// <summary>
        /// Expires only once strictly more than CommandTimeout has passed. With StartTime 10 s and
        /// the default 3 s, at 13 s the test 10 &gt; 10 fails, and at 13.5 s 10.5 &gt; 10 holds, so
        /// the callback gets Expired and true is returned. No expired flag is kept, so every later
        /// call past the deadline invokes the callback again.
        /// </summary>
        public bool CheckInvalidateAndInvoke() {
            if ((Clock.Now - CommandTimeout) > StartTime) {
                Command.InvokeAction(CommandResponseCode.Expired);
                return true;
            }

            return false;
        }
    }
    public class SimModeParameters {
        public double Slope { get; }
        public double WindResistanceCoefficient { get; }

        public SimModeParameters(double slope, double windResistanceCoefficient) {
            Slope = slope;
            WindResistanceCoefficient = windResistanceCoefficient;
        }
    }
}
