/*
 * Declares OK and cancel events; OK carries an object payload.
 */
using System;

namespace SelreTia.Interfaces;

public interface IDialogControl
{
    event EventHandler<object> OnOK;
    
    event EventHandler OnCancel;
}
