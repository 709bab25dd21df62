/*
 * Gender choice for test riders, with Random as a third option.
 */
using System;

namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderGender
    {
        Male, 
        Female, 
        Random
    }
}
