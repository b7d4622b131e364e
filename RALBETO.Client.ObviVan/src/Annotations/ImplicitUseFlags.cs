/*
 * Bit-flag enums whose Default members are combinations: ImplicitUseTargetFlags.Default equals
 * Itself (1), WithMembers is 1 | 2 = 3, and ImplicitUseKindFlags.Default is Access | Assign |
 * InstantiatedWithFixedConstructorSignature, 1 | 2 | 4 = 7.
 */
using System;

namespace RALBETO.Client.ObviVan.Annotations {
    [Flags] public enum ImplicitUseTargetFlags : int {
        Default = 1,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }

    [Flags] public enum ImplicitUseKindFlags : int {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
