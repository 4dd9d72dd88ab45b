/*
 * Fetches a group's members through the REST agency, wraps each one in a TrusteeViewModel and
 * shows them in a modal dialog. ShowDialog builds the whole view model first and assigns it as the
 * view's DataContext. Only then does it block on the view's ShowDialog, so the member request has
 * finished before the window opens.
 */
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.ProfilePanel;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.GroupMember
{
    /// <summary>
    /// Group members (Presenter) class
    /// </summary>
    public class GroupMemberPresenter : IFilePickerGroupMemberPresenter
    {
        private readonly IFilePickerGroupMemberView _view;
        private readonly IWRestAgency _agency;

        /// <summary>
        /// Default
        /// </summary>
        public static Func<IFilePickerGroupMemberView, IWRestAgency, IFilePickerGroupMemberPresenter> CreateInstance { get; set; } = (view, agency) => new GroupMemberPresenter(view, agency);

        private GroupMemberPresenter(IFilePickerGroupMemberView view, IWRestAgency agency)
        {
            _view = view ?? throw new ArgumentNullException("view");
            _agency = agency ?? throw new ArgumentNullException("agency");
        }

        /// <summary>
        /// The group must not be null, because its Id is read while the view model is built. The
        /// result is whatever the view's ShowDialog returns.
        /// </summary>
        public bool? ShowDialog(TrusteeViewModel group)
        {
            _view.DataContext = CreateViewMode(group, _agency);

            return _view.ShowDialog();
        }

        private static GroupMemberDlgViewModel CreateViewMode(TrusteeViewModel group, IWRestAgency agency)
        {
            var viewModel = new GroupMemberDlgViewModel
            {
                DialogTitle = LocalizableResources.GROUP_USER_LIST_TITLE,
                Group = group
            };

            // The group's Id is passed as a string, with null as the second argument. Each
            // returned object becomes one TrusteeViewModel in the dialog's list.
            var users = agency.GroupAgent.GetGroupMembers(group.Id.ToString(), null);
            foreach (var userObj in users)
                viewModel.Users.Add(new TrusteeViewModel(userObj));
            // The count comes from the returned array's length, so three members give "3 user(s)".
            viewModel.UserCount = $"{users.Length} user(s)";

            return viewModel;
        }
    }
}
