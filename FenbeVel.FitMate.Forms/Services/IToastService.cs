/*
 * Contract for brief on-screen messages, a loading indicator, and dismissal.
 */
using System;

namespace FenbeVel.FitMate.Forms.Services
{
    public interface IToastService
    {
        void Show(String message);
        void Dismiss();

        void ShowLoading();
    }
}
