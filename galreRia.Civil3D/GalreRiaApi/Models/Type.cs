/*
 * Vector/Solids enum; inside this namespace, a plain Type resolves here rather than to
 * System.Type.
 */
using System;

namespace galreRia.Civil3D.GalreRiaApi.Models
{
    public enum Type
    {
        Vector = 0,
        Solids = 1
    }
}
