/*
 * Declares the shared base of the library's interfaces: getting and setting a UInt32 language
 * reference by index.
 */
using System;

namespace SDLib
{
    public interface ISDObject
    {
        UInt32 GetLanguageRef( int index );
        void SetLanguageRef(int index, UInt32 languageRef);
    }
}
