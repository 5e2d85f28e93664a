/*
 * Shows an editable form of installer contact details and saves the edits when the form closes.
 * The constructor loads the stored profile, builds a sheet, and adds one label and one text box
 * for each profile field, with each box starting on that field's saved value. The text boxes are
 * kept as fields so that the closing handler can read them later. When the sheet raises its
 * closing event, every box's text is copied back into the profile and the profile is saved.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using static Utils.UI;

namespace dradetro.SheetsPdf
    {
    public class SheetInstaller : Window
        {
        /// <summary>
        /// The closing handler reads these boxes, so they are stored rather than kept as
        /// constructor locals.
        /// </summary>
        TextBox Company;
        TextBox ContactFirstName;
        TextBox ContactLastName;
        TextBox AddressLine1;
        TextBox AddressLine2;
        TextBox AddressLine3;
        TextBox Phone;
        TextBox Email;
        TextBox Website;
        /// <summary>
        /// This profile is loaded once in the constructor, and the same instance is written and
        /// saved on close.
        /// </summary>
        InstallerId.Profile profile;

        /// <summary>
        /// Draws the User Interface Screen
        /// </summary>
        public SheetInstaller()
            {
            Info info = new("Installer", Core.SysEnv.Dat.ProjectName, Core.SysEnv.rootDat.SerialNumber);
            Sheet sheet = new Sheet(info, 20, 20, 46, false);
            profile = new InstallerId.Profile();
            // Load must run before the boxes are built, because each box takes its starting text
            // from profile.dat.
            profile.Load();

            int row = 3, clmin = 3, offset = 10;

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Company");
            Company = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.Company);

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Address Line 1");
            AddressLine1 = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.AddressLine1);

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Address Line 2");
            AddressLine2 = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.AddressLine2);

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Address Line 3");
            AddressLine3 = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.AddressLine3);

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Contact First Name");
            ContactFirstName = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.ContactFirstName);

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Contact Last Name");
            ContactLastName = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.ContactLastName);

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Phone");
            Phone = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.Phone);

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Email");
            Email = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.Email);

            Utils.UI.TextBlock(row += 3, clmin, sheet.grid, new string[] { "IBase", "ISetup", "IHdr" }, "Website");
            Website = Utils.UI.TextBox(row, offset, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, profile.dat.Website);

            // Edits reach the profile only through this handler, so the profile is saved only when
            // the sheet raises closing.
            sheet.closing += Sheet_closing;
            }

        /// <summary>
        /// All nine fields are copied before the single Save call, so the saved profile holds the
        /// whole form at once.
        /// </summary>
        void Sheet_closing()
            {
            profile.dat.Company = Company.Text;
            profile.dat.AddressLine1 = AddressLine1.Text;
            profile.dat.AddressLine2 = AddressLine2.Text;
            profile.dat.AddressLine3 = AddressLine3.Text;
            profile.dat.ContactFirstName = ContactFirstName.Text;
            profile.dat.ContactLastName = ContactLastName.Text;
            profile.dat.Email = Email.Text;
            profile.dat.Phone = Phone.Text;
            profile.dat.Website = Website.Text;
            profile.Save();
            }
        }
    }
