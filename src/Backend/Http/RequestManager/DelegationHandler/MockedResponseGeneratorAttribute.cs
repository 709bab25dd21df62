/*
 * A marker attribute for classes; it carries no data or behavior.
 */
using System;

namespace Sydenor.Backend.Http.RequestManager.DelegationHandler {
    [AttributeUsage(AttributeTargets.Class)]
    public class MockedResponseGeneratorAttribute : Attribute {
    }
}
