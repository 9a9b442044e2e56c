/*
 * jQuery.confirm(message, ok, cancel, options): asks a question in a modal jQuery UI dialog with
 * an OK and a Cancel button, then calls ok or cancel (either may be omitted). The options are
 * passed on to the dialog; the button texts are jQuery.confirm.okText and cancelText.
 */
(function ($) {
    $.confirm = function (message, ok, cancel, options) {
        var answered = false,
            $dialog = $('<div><span class="ui-confirm-icon"></span><div class="ui-confirm-message"></div></div>');
        $dialog.find('.ui-confirm-message').text(message);
        $dialog.dialog($.extend({
            dialogClass: 'ui-confirm',
            modal: true,
            resizable: false,
            buttons: [{
                text: $.confirm.okText,
                click: function () {
                    answered = true;
                    $(this).dialog('close');
                    if (ok) {
                        ok();
                    }
                }
            }, {
                text: $.confirm.cancelText,
                click: function () {
                    $(this).dialog('close');
                }
            }],
            close: function () {
                $(this).dialog('destroy').remove();
                if (!answered && cancel) {
                    cancel();
                }
            }
        }, options));
        if ($.fn.bgiframe) {
            $dialog.parent().bgiframe();
        }
        return $dialog;
    };
    $.confirm.okText = 'OK';
    $.confirm.cancelText = 'Cancel';
})(jQuery);
