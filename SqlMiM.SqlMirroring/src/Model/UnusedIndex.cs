/*
 * Defines a model type that takes everything from the common Index and adds no members of its own.
 */
using System;
using Microsoft.Win32;

namespace SqlMiM.SqlMirroring.Model
{
    public class UnusedIndex : SqlMiM.Common.Model.Index
    {
        public UnusedIndex() : base()
        {
        }
    }
}
