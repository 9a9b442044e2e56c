/*
 * jQuery.fn.iframeDialog(options): shows a page in an iframe inside a modal jQuery UI dialog made
 * from the selected element. options.url is the page; with options.method other than GET the
 * fields of options.data are posted to it by a form aimed at the iframe. options.width and
 * options.height size the dialog when given; the element's title becomes the dialog's title.
 */
(function ($) {
    $.fn.iframeDialog = function (options) {
        options = options || {};
        return this.each(function () {
            var $dialog = $(this), $frame = $dialog.children('iframe.ui-iframedialog-frame');
            if (!$frame.length) {
                $frame = $('<iframe class="ui-iframedialog-frame" frameborder="0"></iframe>')
                    .attr('name', this.id + '_frame')
                    .css({ width: '100%', height: '100%', border: 0 })
                    .appendTo($dialog);
                $dialog.dialog({
                    autoOpen: false,
                    modal: true,
                    close: function () {
                        $frame.attr('src', 'about:blank');
                    }
                });
                if ($.fn.bgiframe) {
                    $dialog.parent().bgiframe();
                }
            }
            if (options.width != null) {
                $dialog.dialog('option', 'width', options.width);
            }
            if (options.height != null) {
                $dialog.dialog('option', 'height', options.height);
            }
            $dialog.dialog('open');
            if (!options.method || /^get$/i.test(options.method)) {
                $frame.attr('src', options.url);
                return;
            }
            var $form = $('<form></form>')
                .attr({ action: options.url, method: options.method, target: $frame.attr('name') })
                .hide();
            $.each(options.data || {}, function (name, value) {
                $('<input type="hidden"/>').attr('name', name).val(value == null ? '' : value).appendTo($form);
            });
            $frame.one('load', function () {
                $form.remove();
            });
            $form.appendTo(document.body).submit();
        });
    };
})(jQuery);
